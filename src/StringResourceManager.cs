/*
 * Loads every user-visible string and a few text-memo settings from an ini file once, into three
 * holder objects that the rest of the program reads through a lazily created single instance. The
 * first read of Instance runs the private constructor, which calls LoadIniFileResource. That
 * method picks the file with GetIniFilePath, reads each key through
 * IniFileHelper.GetPrivateProfileString into one shared StringBuilder, turns each literal
 * backslash-n into a real line break and stores the result. Plain texts are stored as read, while
 * the font family, font weight, font size, line count and length are converted, and the last four
 * fall back to fixed defaults.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Reflection;
using System.IO;
using System.Globalization;

namespace Com.Pelvitia.PC.TouchMemo
{
    internal class StringResourceManager
    {
        /// <summary>
        /// Only the file name; GetIniFilePath joins it with the executable's folder or with a
        /// culture subfolder of that folder.
        /// </summary>
        private static readonly string s_iniFileName = "StringResources.ini";
        /// <summary>
        /// Serves both as the StringBuilder's starting capacity and as the size passed with every
        /// read, so changing it here changes both together.
        /// </summary>
        private static readonly int s_bufferSize = 1024;

        /// <summary>
        /// Stays null until the first read of Instance.
        /// </summary>
        private static StringResourceManager s_instance;

        /// <summary>
        /// The constructor is private, so the only instance comes from Instance; all values are
        /// read here, so the first access to Instance pays for the file reads and passes on any
        /// exception they throw.
        /// </summary>
        private StringResourceManager()
        {
            LoadIniFileResource();
        }

        public static StringResourceManager Instance
        {
            get
            {
                // s_instance is assigned only after the constructor returns, so if loading throws
                // it stays null and the next access tries again.
                if (s_instance == null)
                {
                    s_instance = new StringResourceManager();
                }

                return s_instance;
            }
        }

        /// <summary>
        /// These three properties are set at the start of LoadIniFileResource, so once Instance
        /// returns none of them is null; their contents are the values filled in after that.
        /// </summary>
        public ApplicationStringResources ApplicationResources { get; private set; }

        public MainWindowStringResources MainWindowResources { get; private set; }

        public MemoEditWindowStringResources MemoEditWindowResources { get; private set; }

        /// <summary>
        /// Returns the most specific existing ini path: for a UI culture named fr-CA it tries
        /// &lt;exe folder&gt;\fr-CA\StringResources.ini, then &lt;exe
        /// folder&gt;\fr\StringResources.ini, and otherwise the file directly in the exe folder.
        /// That last path is returned without checking that the file exists.
        /// </summary>
        private string GetIniFilePath()
        {
            // The base folder is the one holding the entry assembly, not the current working
            // directory, so starting the program from another directory does not change which file
            // is read.
            string baseDirectory = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string path = System.IO.Path.Combine(baseDirectory, s_iniFileName);

            // カルチャ固有のリソースが存在した場合、そのリソースを優先する
            string cultureName = CultureInfo.CurrentUICulture.Name;
            // The invariant culture has an empty Name, so in that case only the base-folder file
            // is considered.
            if (!String.IsNullOrEmpty(cultureName))
            {
                string directory = System.IO.Path.Combine(baseDirectory, cultureName);
                string candidateFile = System.IO.Path.Combine(directory, s_iniFileName);
                // The exact culture folder wins when its file exists; the shorter name is tried
                // only when it does not.
                if (File.Exists(candidateFile))
                {
                    path = candidateFile;
                }
                else
                {
                    // カルチャ名にダッシュが含まれていた場合、
                    // ダッシュ手前までの文字列をカルチャ固有リソースの名称とみなし、
                    // 存在チェックを行う
                    string[] cultures = cultureName.Split('-');
                    // A name without a dash, such as fr, gives one element and so has no shorter
                    // fallback; a name with several parts, such as zh-Hant-TW, falls back only to
                    // its first part, zh.
                    if (cultures.Length > 1)
                    {
                        directory = System.IO.Path.Combine(baseDirectory, cultures[0]);
                        candidateFile = System.IO.Path.Combine(directory, s_iniFileName);
                        if (File.Exists(candidateFile))
                        {
                            path = candidateFile;
                        }
                    }
                }
            }

            return path;
        }

        /// <summary>
        /// Each read passes an empty string as the default value and the shared builder as the
        /// target, then copies the builder's text into one property, in the fixed order of the
        /// three sections.
        /// </summary>
        private void LoadIniFileResource()
        {
            // The holders are published through the properties before any read, so the property
            // objects and these locals are the same instances being filled below.
            var applicationResources = new ApplicationStringResources();
            var mainResources = new MainWindowStringResources();
            var memoEditResources = new MemoEditWindowStringResources();
            ApplicationResources = applicationResources;
            MainWindowResources = mainResources;
            MemoEditWindowResources = memoEditResources;

            string path = GetIniFilePath();
            // One helper for the chosen path serves all three sections: ApplicationResources,
            // MainWindowResources and MemoEditWindowResources.
            var iniFileHelper = new IniFileHelper(path);
            // One builder is reused for every key; setting Length to 0 before each read makes the
            // text for each key start from an empty buffer instead of following the previous key's
            // text.
            var sb = new StringBuilder(s_bufferSize);

            // Created once and used only for TextMemoFontWeight below.
            var fontWeightConverter = new FontWeightConverter();

            // アプリケーションリソース
            sb.Length = 0;
            // The size argument is the same 1024 as the builder's capacity, cast because the
            // parameter takes a uint.
            iniFileHelper.GetPrivateProfileString("ApplicationResources", "DataFolderName", "", sb, (uint)s_bufferSize);
            // The C# literal "\\n" is the two characters backslash and n, so an ini value written
            // as First\nSecond becomes two lines joined by Environment.NewLine; every key below
            // gets the same treatment, numeric ones included.
            applicationResources.DataFolderName = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("ApplicationResources", "DeleteMemoConfirmationMessageCaption", "", sb, (uint)s_bufferSize);
            applicationResources.DeleteMemoConfirmationMessageCaption = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("ApplicationResources", "DeleteMemoConfirmationMessage", "", sb, (uint)s_bufferSize);
            applicationResources.DeleteMemoConfirmationMessage = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("ApplicationResources", "SaveMemoErrorMessageCaption", "", sb, (uint)s_bufferSize);
            applicationResources.SaveMemoErrorMessageCaption = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("ApplicationResources", "SaveMemoErrorMessage", "", sb, (uint)s_bufferSize);
            applicationResources.SaveMemoErrorMessage = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("ApplicationResources", "ResetEditConfirmationMessageCaption", "", sb, (uint)s_bufferSize);
            applicationResources.ResetEditConfirmationMessageCaption = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("ApplicationResources", "ResetEditConfirmationMessage", "", sb, (uint)s_bufferSize);
            applicationResources.ResetEditConfirmationMessage = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("ApplicationResources", "ResetOrderConfirmationMessageCaption", "", sb, (uint)s_bufferSize);
            applicationResources.ResetOrderConfirmationMessageCaption = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("ApplicationResources", "ResetOrderConfirmationMessage", "", sb, (uint)s_bufferSize);
            applicationResources.ResetOrderConfirmationMessage = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("ApplicationResources", "CannotUseImageFileMessageCaption", "", sb, (uint)s_bufferSize);
            applicationResources.CannotUseImageFileMessageCaption = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("ApplicationResources", "CannotUseImageFileMessage", "", sb, (uint)s_bufferSize);
            applicationResources.CannotUseImageFileMessage = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("ApplicationResources", "ExitOnResolutionChangedMessageCaption", "", sb, (uint)s_bufferSize);
            applicationResources.ExitOnResolutionChangedMessageCaption = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("ApplicationResources", "ExitOnResolutionChangedMessage", "", sb, (uint)s_bufferSize);
            applicationResources.ExitOnResolutionChangedMessage = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("ApplicationResources", "SaveExitOnResolutionChangedMessageCaption", "", sb, (uint)s_bufferSize);
            applicationResources.SaveExitOnResolutionChangedMessageCaption = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("ApplicationResources", "SaveExitOnResolutionChangedMessage", "", sb, (uint)s_bufferSize);
            applicationResources.SaveExitOnResolutionChangedMessage = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("ApplicationResources", "UnhandledExceptionMessageCaption", "", sb, (uint)s_bufferSize);
            applicationResources.UnhandledExceptionMessageCaption = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("ApplicationResources", "UnhandledExceptionMessage", "", sb, (uint)s_bufferSize);
            applicationResources.UnhandledExceptionMessage = sb.ToString().Replace("\\n", Environment.NewLine);

            // メインウィンドウリソース
            sb.Length = 0;
            // Key names match the property names, so renaming a property here also means renaming
            // its key in each culture's ini file.
            iniFileHelper.GetPrivateProfileString("MainWindowResources", "Title", "", sb, (uint)s_bufferSize);
            mainResources.Title = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MainWindowResources", "CloseButtonText", "", sb, (uint)s_bufferSize);
            mainResources.CloseButtonText = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MainWindowResources", "MaximizeButtonText", "", sb, (uint)s_bufferSize);
            mainResources.MaximizeButtonText = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MainWindowResources", "RestoreButtonText", "", sb, (uint)s_bufferSize);
            mainResources.RestoreButtonText = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MainWindowResources", "CreateNewMemoLabelText", "", sb, (uint)s_bufferSize);
            mainResources.CreateNewMemoLabelText = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MainWindowResources", "NewStylusMemoButtonText", "", sb, (uint)s_bufferSize);
            mainResources.NewStylusMemoButtonText = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MainWindowResources", "NewTextMemoButtonText", "", sb, (uint)s_bufferSize);
            mainResources.NewTextMemoButtonText = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MainWindowResources", "ResetOrderButtonText", "", sb, (uint)s_bufferSize);
            mainResources.ResetOrderButtonText = sb.ToString().Replace("\\n", Environment.NewLine);

            // メモ編集ウィンドウリソース
            sb.Length = 0;
            // This section reuses the key name Title; it does not clash with the main window's
            // Title because the section name differs.
            iniFileHelper.GetPrivateProfileString("MemoEditWindowResources", "Title", "", sb, (uint)s_bufferSize);
            memoEditResources.Title = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MemoEditWindowResources", "NewMemoLabelText", "", sb, (uint)s_bufferSize);
            memoEditResources.NewMemoLabelText = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MemoEditWindowResources", "EditMemoLabelText", "", sb, (uint)s_bufferSize);
            memoEditResources.EditMemoLabelText = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MemoEditWindowResources", "SaveButtonText", "", sb, (uint)s_bufferSize);
            memoEditResources.SaveButtonText = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MemoEditWindowResources", "CancelButtonText", "", sb, (uint)s_bufferSize);
            memoEditResources.CancelButtonText = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MemoEditWindowResources", "DeleteButtonText", "", sb, (uint)s_bufferSize);
            memoEditResources.DeleteButtonText = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MemoEditWindowResources", "DeleteDescriptionLabelText", "", sb, (uint)s_bufferSize);
            memoEditResources.DeleteDescriptionLabelText = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MemoEditWindowResources", "ResetButtonText", "", sb, (uint)s_bufferSize);
            memoEditResources.ResetButtonText = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MemoEditWindowResources", "MemoSelectionAreaLabelText", "", sb, (uint)s_bufferSize);
            memoEditResources.MemoSelectionAreaLabelText = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MemoEditWindowResources", "MemoColorLabelText", "", sb, (uint)s_bufferSize);
            memoEditResources.MemoColorLabelText = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MemoEditWindowResources", "MemoShapeLabelText", "", sb, (uint)s_bufferSize);
            memoEditResources.MemoShapeLabelText = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MemoEditWindowResources", "PenColorSelectionAreaLabelText", "", sb, (uint)s_bufferSize);
            memoEditResources.PenColorSelectionAreaLabelText = sb.ToString().Replace("\\n", Environment.NewLine);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MemoEditWindowResources", "TextMemoFont", "", sb, (uint)s_bufferSize);
            string textMemoFont = sb.ToString().Replace("\\n", Environment.NewLine);
            // The font name gets no default or check: the text read is handed as is to the
            // FontFamily constructor.
            memoEditResources.TextMemoFont = new FontFamily(textMemoFont);

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MemoEditWindowResources", "TextMemoFontWeight", "", sb, (uint)s_bufferSize);
            string textMemoFontWeight = sb.ToString().Replace("\\n", Environment.NewLine);
            // Normal is assigned first so that an empty value and an unconvertible value both end
            // as Normal; for example Bold converts to FontWeights.Bold.
            memoEditResources.TextMemoFontWeight = FontWeights.Normal; // デフォルト値
            if (!String.IsNullOrEmpty(textMemoFontWeight))
            {
                // The empty catch below swallows every exception type, not only format errors, so
                // any failure of the conversion or of the cast keeps the default.
                try
                {
                    // 不正値が格納されていた場合、例外がスローされるので、その場合にはデフォルト値を格納する
                    memoEditResources.TextMemoFontWeight = (FontWeight)fontWeightConverter.ConvertFromString(textMemoFontWeight);
                }
                catch { }
            }

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MemoEditWindowResources", "TextMemoFontSize", "", sb, (uint)s_bufferSize);
            string textMemoFontSize = sb.ToString().Replace("\\n", Environment.NewLine);
            // Starts at 1 and is replaced only by a successful parse.
            memoEditResources.TextMemoFontSize = 1; // デフォルト値
            double fontSizeValue;
            // NumberStyles.Float with the invariant culture fixes the decimal separator as a dot
            // whatever the user's locale: 12.5 gives 12.5 and 1.2e1 gives 12, while 12,5 fails
            // because Float allows no thousands separators, so the size stays 1.
            if ((!String.IsNullOrEmpty(textMemoFontSize)) && (Double.TryParse(textMemoFontSize, NumberStyles.Float, CultureInfo.InvariantCulture, out fontSizeValue)))
            {
                // Any value TryParse accepts is stored as is, without a range check.
                memoEditResources.TextMemoFontSize = fontSizeValue;
            }

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MemoEditWindowResources", "TextMemoMaximumLineCount", "", sb, (uint)s_bufferSize);
            string textMemoMaximumLineCountString = sb.ToString().Replace("\\n", Environment.NewLine);
            memoEditResources.TextMemoMaximumLineCount = 1; // デフォルト値
            int textMemoMaximumLineCountValue;
            // This overload parses integers with the current culture: 20 gives 20, while 20.0
            // fails, and so does 3000000000 because it is beyond the Int32 range; each failure
            // keeps 1.
            if ((!String.IsNullOrEmpty(textMemoMaximumLineCountString)) && (Int32.TryParse(textMemoMaximumLineCountString, out textMemoMaximumLineCountValue)))
            {
                memoEditResources.TextMemoMaximumLineCount = textMemoMaximumLineCountValue;
            }

            sb.Length = 0;
            iniFileHelper.GetPrivateProfileString("MemoEditWindowResources", "TextMemoMaximumLength", "", sb, (uint)s_bufferSize);
            string textMemoMaximumLengthString = sb.ToString().Replace("\\n", Environment.NewLine);
            // Follows the same rule as the line count: 200 gives 200, while an empty value or abc
            // stays 1.
            memoEditResources.TextMemoMaximumLength = 1; // デフォルト値
            int textMemoMaximumLengthValue;
            if ((!String.IsNullOrEmpty(textMemoMaximumLengthString)) && (Int32.TryParse(textMemoMaximumLengthString, out textMemoMaximumLengthValue)))
            {
                memoEditResources.TextMemoMaximumLength = textMemoMaximumLengthValue;
            }
        }
    }
}
