/*
 * Holds shared helpers for the memo application. The static constructor fixes the memo data and
 * picture folder paths once. Other methods search the WPF visual tree up or down for an element of
 * a given type, build a file path that does not clash with an existing file or folder, and scale
 * an image frame into a standalone bitmap. GetScaleTransformedBitmap works out the target size,
 * applies a scale transform, and re-encodes the result with the encoder chosen by GetEncoder,
 * falling back to BMP. IsImageFile decides by extension alone.
 */
namespace Com.Pelvitia.PC.TouchMemo
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Ink;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// さまざまな処理のヘルパーメソッドを提供するクラスです。
    /// </summary>
    internal static class MiscellaneousHelper
    {
        /// <summary>
        /// 画像ファイルと認識できる拡張子の一覧です。
        /// </summary>
        private static readonly string[] s_imageFileExtensions = new string[] { ".jpeg", ".jpg", ".png", ".gif", ".bmp" };

        /// <summary>
        /// <see cref="MiscellaneousHelper"/>クラスの静的メンバの初期化を実行します。
        /// </summary>
        static MiscellaneousHelper()
        {
            // The data folder starts from the local application data folder and then gets the
            // entry assembly's company name and the configured folder name appended; for example,
            // company C and folder name F give LocalApplicationData\C\F.
            string localApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            MemoDataFolderPath = localApplicationData;
            object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(
                typeof(AssemblyCompanyAttribute), false);
            if (attributes.Length > 0)
            {
                MemoDataFolderPath = Path.Combine(localApplicationData, ((AssemblyCompanyAttribute)attributes[0]).Company);
            }

            // The picture folder is the user's Pictures folder plus the same folder name when one
            // is set; the company name is not used here.
            MemoImageFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

            string folderName = StringResourceManager.Instance.ApplicationResources.DataFolderName;
            // An empty or missing folder name leaves both base paths as they are.
            if (string.IsNullOrEmpty(folderName) == false)
            {
                MemoDataFolderPath = Path.Combine(MemoDataFolderPath, folderName);
                MemoImageFolderPath = Path.Combine(MemoImageFolderPath, folderName);
            }
        }

        #region properties
        /// <summary>
        /// メモのデータを格納するフォルダへのパスを取得します。
        /// アセンブリに含まれているCompanyAttributeの文字列と、ベースフォルダに指定のパスをベースにセットします。
        /// </summary>
        /// <value>
        /// メモデータを格納するフォルダへのパス。
        /// </value>
        public static string MemoDataFolderPath { get; private set; }

        /// <summary>
        /// メモの画像を格納するフォルダへのパスを取得します。
        /// </summary>
        /// <value>
        /// メモ画像ファイルのフォルダへのパス。
        /// </value>
        public static string MemoImageFolderPath { get; private set; }
        #endregion

        #region methods
        #region Find Visual Tree utility
        /// <summary>
        /// ビジュアルツリー上の要素の祖先である、指定した型の最初の要素を検索します。
        /// </summary>
        /// <typeparam name="parent">親要素の型。</typeparam>
        /// <param name="child">子要素。</param>
        /// <returns>
        /// 指定した要素の祖先から見つかった指定した型の最初の親。
        /// </returns>
        public static parent FindVisualParent<parent>(DependencyObject child) where parent : DependencyObject
        {
            // A null child yields null rather than an exception.
            if (child == null)
            {
                return null;
            }

            DependencyObject parentObject = child;
            parent foundParent = null;
            while (foundParent == null)
            {
                // The walk starts from the child's parent, so the child itself is never returned
                // even if it has the wanted type.
                parentObject = VisualTreeHelper.GetParent(parentObject);
                if (parentObject == null)
                {
                    // Reaching the root without a match returns null.
                    break;
                }

                foundParent = parentObject as parent;
            }

            return foundParent;
        }

        /// <summary>
        /// ビジュアルツリー上の要素の子孫である、指定した型の最初の子を取得。
        /// 名前が指定されている場合は、名前の一致も見る
        /// </summary>
        /// <typeparam name="childItem">子要素の型。</typeparam>
        /// <param name="obj">親要素。</param>
        /// <returns>指定したタイプの最初の子要素。</returns>
        public static childItem FindVisualChild<childItem>(DependencyObject obj, string name) where childItem : DependencyObject
        {
            // The search is depth-first in child order: each child is tested and then searched
            // through its whole subtree before its next sibling is looked at, so the first match
            // in that order wins.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                // A null or empty name matches any child of the type; otherwise only a
                // FrameworkElement whose Name equals name matches. An element of the right type
                // with the wrong name is still searched below.
                if ((child != null) &&
                    (child is childItem))
                {
                    // 名前が指定されていない、または名前が見つかっているいずれか
                    if ((string.IsNullOrEmpty(name)) ||
                        ((child is FrameworkElement == true) && (((FrameworkElement)child).Name == name)))
                    {
                        return (childItem)child;
                    }
                }

                childItem childOfChild = FindVisualChild<childItem>(child, name);

                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }

            // Returns null when no descendant matches.
            return null;
        }
        #endregion

        /// <summary>
        /// 指定されたファイルパスと重複しない名前を持つファイルパスを取得します。
        /// 必要であればファイル名に ({0}) という形のサフィックスを付加します。
        /// </summary>
        /// <param name="filePath">ユニークな名前を求める元のファイルパス。</param>
        /// <returns>指定されたファイルパスと重複しない名前を持つファイルパス。</returns>
        #region path check and correct utility
        public static string GetUniqueFilePath(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException();
            }

            // Splits the path into folder, name and extension. For a root path such as C:\ the
            // folder part is null, so the overload below throws ArgumentNullException.
            return GetUniqueFilePath(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath), Path.GetExtension(filePath));
        }

        /// <summary>
        /// 指定されたフォルダで重複しないファイル名を持つファイルパスを取得します。
        /// 必要であればファイル名に ({0}) という形のサフィックスを付加します。
        /// </summary>
        /// <param name="folder">ファイルを作成するフォルダ。</param>
        /// <param name="fileName">ユニークな名前を求める元のファイル名(拡張子、フォルダを除く)。</param>
        /// <param name="extension">ファイルの拡張子。</param>
        /// <returns>
        /// 指定されたフォルダに重複しないファイル名を持つファイルパス。
        /// </returns>
        public static string GetUniqueFilePath(string folder, string fileName, string extension)
        {
            // nullチェック
            if (folder == null || fileName == null || extension == null)
            {
                throw new ArgumentNullException();
            }

            string filePath = Path.Combine(folder, fileName + extension);
            // A path counts as taken when either a file or a directory exists there. Numbering
            // starts at 2, so if memo.jpg is taken, ExistingFileSuffixFormat gives memo(2).jpg,
            // then memo(3).jpg, and so on.
            int suffixNumber = 2;
            //// 存在しないファイル名が見つかるまでファイル名に数値を付ける
            while (File.Exists(filePath) || Directory.Exists(filePath))
            {
                string suffix = string.Format(CultureInfo.InvariantCulture, Properties.Resources.ExistingFileSuffixFormat, suffixNumber++);
                filePath = Path.Combine(folder, fileName + suffix + extension);
            }

            return filePath;
        }
        #endregion

        /// <summary>
        /// 指定されたフレームを拡大縮小します。
        /// 拡大縮小の調整を行うため、補足されていない以外の例外が発生することがあります。
        /// </summary>
        /// <param name="source">入力画像データ。</param>
        /// <param name="width">入力画像データの幅。</param>
        /// <param name="height">入力画像データの高さ。</param>
        /// <param name="keepAspectRatio">アスペクト比を保つかどうかの値。</param>
        /// <returns>画像処理された出力画像データ。</returns>
        #region stream and pixel mapping utility
        public static BitmapSource GetScaleTransformedBitmap(BitmapFrame source, int width, int height, bool keepAspectRatio)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            int outputWidth = width;
            int outputHeight = height;
            // When both sizes are non-zero they form the target box, which is shrunk on one side
            // if keepAspectRatio is set; a zero size is derived from the other one below.
            if ((outputWidth != 0) && (outputHeight != 0))
            {
                if (keepAspectRatio)
                {
                    // 縦横比を維持するように縦横のサイズを補正する
                    double widthRate = (double)outputWidth / source.PixelWidth;
                    double heightRate = (double)outputHeight / source.PixelHeight;
                    if (widthRate < heightRate)
                    {
                        // For an 800x600 frame into 200x200, widthRate is 0.25 and heightRate
                        // about 0.33, so the width limits and outputHeight becomes 150, giving
                        // 200x150; without keepAspectRatio the result is stretched to 200x200.
                        outputHeight = (int)(source.PixelHeight * widthRate);
                    }
                    else
                    {
                        outputWidth = (int)(source.PixelWidth * heightRate);
                    }
                }
            }

            if (outputWidth == 0)
            {
                double rate = 1.0;
                if (height != 0)
                {
                    rate = (double)height / source.PixelHeight;
                }

                // With width 0 and height 100 for an 800x600 frame, rate is 100/600 and
                // outputWidth becomes 133 after truncation to int; with both sizes 0 the rate
                // stays 1 and the original size is kept.
                outputWidth = (int)(source.PixelWidth * rate);
            }

            if (outputHeight == 0)
            {
                double rate = 1.0;
                if (width != 0)
                {
                    rate = (double)width / source.PixelWidth;
                }

                outputHeight = (int)(source.PixelHeight * rate);
            }

            // 実際の拡大縮小率を求める
            double scaleX = (double)outputWidth / source.PixelWidth;
            double scaleY = (double)outputHeight / source.PixelHeight;
            // A same-size request skips the transform, but the frame is still re-encoded below.
            BitmapSource outputData = source;
            // サイズが変わる場合は、拡大縮小実施
            if (!((scaleX == 1d) && (scaleY == 1d)))
            {
                TransformedBitmap transformedBitmap = new TransformedBitmap();
                transformedBitmap.BeginInit();
                transformedBitmap.Source = source;
                transformedBitmap.Transform = new ScaleTransform(scaleX, scaleY);
                transformedBitmap.EndInit();
                outputData = transformedBitmap;
            }

            // エンコードした画像をBitmapFrameとして読み直し、元のソースから切り離した画像を取得します。
            try
            {
                // Encoding and then reading back from a MemoryStream with OnLoad copies the
                // pixels, so the result no longer depends on the source frame or its file stream.
                // The encoder follows the source decoder's format, and a frame without a decoder
                // gets BMP.
                BitmapEncoder enc = GetEncoder(source.Decoder);
                enc.Frames.Add(BitmapFrame.Create(outputData));
                using (MemoryStream ms = new MemoryStream())
                {
                    enc.Save(ms);

                    // ストリーム位置が0でないと読み込みに失敗するので、戻してやる
                    ms.Seek(0, SeekOrigin.Begin);
                    outputData = BitmapFrame.Create(ms, BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
                }
            }
            catch (Exception err)
            {
                // Any failure in the format-matched path, including one from GetEncoder, is
                // written as a warning through ApplicationTraceSource, and the same pixels are
                // re-encoded as BMP; an exception from this fallback reaches the caller.
                ApplicationTraceSource.TraceEvent(TraceEventType.Warning, 0, err.ToString());

                //// 元のエンコードでエラー発生時は、Bmpでエンコードし直す。
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(outputData));
                using (MemoryStream ms = new MemoryStream())
                {
                    enc.Save(ms);

                    // ストリーム位置が0でないと読み込みに失敗するので、戻してやる
                    ms.Seek(0, SeekOrigin.Begin);
                    outputData = BitmapFrame.Create(ms, BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
                }
            }

            return outputData;
        }

        /// <summary>
        /// 指定されたデコーダに対応するエンコーダを取得する。
        /// エンコーダの調整を行うため、補足されていない以外の例外が発生することがあります。
        /// </summary>
        /// <param name="decoder">元になるデータのデコーダ情報。</param>
        /// <returns>デコーダに対応したエンコーダ。</returns>
        public static BitmapEncoder GetEncoder(BitmapDecoder decoder)
        {
            BitmapEncoder returnValue = null;
            if ((decoder == null) || (decoder is BmpBitmapDecoder))
            {
                returnValue = new BmpBitmapEncoder();
            }
            else if (decoder is JpegBitmapDecoder)
            {
                // JPEG re-encoding uses quality 100, which keeps the added compression loss as
                // small as the encoder allows.
                returnValue = new JpegBitmapEncoder
                                  {
                                      QualityLevel = 100,
                                  };

            }
            else if (decoder is GifBitmapDecoder)
            {
                returnValue = new GifBitmapEncoder();
            }
            else if (decoder is PngBitmapDecoder)
            {
                returnValue = new PngBitmapEncoder();
            }
            else
            {
                // Any other format gets the encoder for the decoder's container format; if that
                // fails, the caller falls back to BMP.
                returnValue = BitmapEncoder.Create(decoder.CodecInfo.ContainerFormat);
            }

            return returnValue;
        }
        #endregion

        #region validation
        /// <summary>
        /// 画像ファイルと認識できる拡張子を持っているかどうかを判定します。
        /// </summary>
        /// <param name="path">調べるファイルのパス。</param>
        /// <returns>画像ファイルと認識できる場合は true、それ以外の場合は false。</returns>
        public static bool IsImageFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            string extension = System.IO.Path.GetExtension(path);

            // The comparison ignores case, so PHOTO.JPG counts. Only the five listed extensions
            // match, and a path without an extension yields an empty extension and returns false.
            return s_imageFileExtensions.Contains(extension, StringComparer.CurrentCultureIgnoreCase);
        }
        #endregion
        #endregion
    }
}
