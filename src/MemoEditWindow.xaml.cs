/*
 * Drives the note editing window: the constructor sets it up for text or handwriting, for a new or
 * an existing note, and optionally for a photo, and OnInitialized then localizes button images and
 * labels and scales the whole layout to fit the work area. Color and shape radio buttons feed
 * SetMemoBackground, and a passed-in or dropped image feeds SetImageMode. Both set m_memoType, the
 * ink canvas margin and clip, and the note background, so whichever ran last decides what is
 * saved. Saving renders the note panel to a PNG, at a new unique path for a new note or over the
 * existing path otherwise, and copies type and color into the note data. ResetButton's enabled
 * state doubles as the "has edits" flag that the display-settings handler reads before closing the
 * main window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using Com.Pelvitia.PC.TouchMemo.Properties;
using Microsoft.Win32;

namespace Com.Pelvitia.PC.TouchMemo
{
    /// <summary>
    /// MemoEditWindow.xaml に対するインタラクション ロジック
    /// </summary>
    public partial class MemoEditWindow : Window
    {
        #region Fields

        /// <summary>
        /// 新規メモか
        /// </summary>
        private bool m_isNewMemo;

        /// <summary>
        /// メモのデータ
        /// </summary>
        private MemoData m_memoData;

        /// <summary>
        /// メモを削除するときのコールバック
        /// </summary>
        private Func<MemoData, Window, bool> m_deleteMemoCallback;

        /// <summary>
        /// ウィンドウ移動中か
        /// </summary>
        private bool m_movingWindow;

        /// <summary>
        /// ウィンドウ移動開始時のマウスの位置
        /// </summary>
        private Point m_moveWindowStartMousePosition;

        /// <summary>
        /// ウィンドウ移動開始時のウィンドウの位置
        /// </summary>
        private Point m_moveWindowStartPosition;

        /// <summary>
        /// テキスト／図形モード時の手書きキャンバスの外周
        /// </summary>
        private Thickness m_normalModeDrawCanvasMargin;

        /// <summary>
        /// 画像モード時の手書きキャンバスの外周
        /// </summary>
        private Thickness m_imageModeDrawCanvasMargin;

        /// <summary>
        /// メモの種類。テキスト／図形モードのときは <see cref="F:Com.Pelvitia.PC.TouchMemo.MemoType.Normal"/>、画像モードのときはそれ以外の値になる。
        /// </summary>
        private MemoType m_memoType;

        /// <summary>
        /// 文字数制限を調整中か
        /// </summary>
        private bool m_textAdjusting;

        /// <summary>
        /// 終了のメッセージを表示済みか
        /// </summary>
        private bool m_exitMessageShown;

        #endregion

        #region Native Methods

        /// <summary>
        /// Int32Rect's four ints X, Y, Width, Height are laid out like the native RECT's left, top,
        /// right, bottom, so callers put the right and bottom edges in the Width and Height slots.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ClipCursor")]
        private static extern bool ClipCursor(ref Int32Rect lpRect);

        /// <summary>
        /// Pointer overload so a null rectangle can be passed, which releases any cursor clip.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ClipCursor")]
        private static extern bool ClipCursor(IntPtr lpRect);

        #endregion

        #region Constructors

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="mode">編集モード</param>
        /// <param name="baseImagePath">元画像のパス。指定された場合は画像モードになる。</param>
        /// <param name="memoData">ウィンドウに表示するメモの情報</param>
        /// <param name="isNewMemo">新規のメモかどうかを示す値。新規のメモの場合は <see langword="true"/>、編集中のメモの場合は <see langword="false"/>。</param>
        /// <param name="deleteMemoCallback">メモを削除するときのコールバック。<see langword="null"/>にすると、「削除」ボタンを押しても何もしない。</param>
        public MemoEditWindow(EditMode mode, string baseImagePath, MemoData memoData, bool isNewMemo, Func<MemoData, Window, bool> deleteMemoCallback)
        {
            // メモデータ
            m_memoData = memoData;
            // 新規メモか
            m_isNewMemo = isNewMemo;
            // メモを削除するときのコールバック
            m_deleteMemoCallback = deleteMemoCallback;
            // 初期化
            InitializeComponent();

            // 描画属性初期化
            DrawCanvas.DefaultDrawingAttributes.Width = Settings.Default.StylusPenWidth;
            // The pen tip is round: width and height both come from the same user setting.
            DrawCanvas.DefaultDrawingAttributes.Height = Settings.Default.StylusPenWidth;

            // The designer margin is kept so SetMemoBackground can restore it when photo mode is
            // left; photo mode uses a zero margin so the canvas covers the whole panel and relies
            // on a clip instead.
            m_normalModeDrawCanvasMargin = DrawCanvas.Margin;
            m_imageModeDrawCanvasMargin = new Thickness(0);

            // モードによって外観を変える
            if (mode == EditMode.TextMode)
            {
                // 手書き部分は消す
                DrawCanvas.Visibility = Visibility.Hidden;

                // 文字色のラジオボタンのスタイルを置き換える
                PenColorBlackRadioButton.Style = (Style)Resources["BlackTextRadioButtonStyle"];
                // In text mode the pen-color buttons choose the text color, so they get text
                // styles; PenColorRadioButton_Checked still copies the chosen Foreground to both
                // text and ink.
                PenColorBlueRadioButton.Style = (Style)Resources["BlueTextRadioButtonStyle"];
                PenColorRedRadioButton.Style = (Style)Resources["RedTextRadioButtonStyle"];
                PenColorWhiteRadioButton.Style = (Style)Resources["WhiteTextRadioButtonStyle"];

                // 文字のフォントなど
                MemoTextBox.FontFamily = StringResourceManager.Instance.MemoEditWindowResources.TextMemoFont;
                // Font settings come from the localized resources; MaxLength caps the character
                // count, while MemoTextBox_TextChanged separately caps the number of lines.
                MemoTextBox.FontSize = StringResourceManager.Instance.MemoEditWindowResources.TextMemoFontSize;
                MemoTextBox.FontWeight = StringResourceManager.Instance.MemoEditWindowResources.TextMemoFontWeight;
                MemoTextBox.MaxLength = StringResourceManager.Instance.MemoEditWindowResources.TextMemoMaximumLength;
            }
            else
            {
                // メモのテキストは消す
                MemoTextBox.Visibility = Visibility.Hidden;
            }

            // An existing note shows its saved PNG as the background, and its color and shape
            // cannot be changed because the selection panel stays hidden.
            if (!isNewMemo)
            {
                // 「メモ選択」は描画されない
                NewMemoLabel.Visibility = Visibility.Hidden;
                // 色と図形のパネルも描画されない
                MemoSelectionPanel.Visibility = Visibility.Hidden;
                // ウィンドウの背景：青色メモ
                RootGrid.Background = (Brush)Resources["BaseBrushB"];
                // メモの背景
                MemoRootPanel.Background = CreateImageBrush(m_memoData.ImagePath);
                // Photo notes use the same zero margin and clip as SetImageMode, so new ink on an
                // existing photo note stays inside the photo frame shape.
                if (m_memoData.Type == MemoType.PhotoA)
                {
                    DrawCanvas.Margin = m_imageModeDrawCanvasMargin;
                    DrawCanvas.Clip = (Geometry)Resources["PhotoMemoClipA"];
                }
                else if (m_memoData.Type == MemoType.PhotoB)
                {
                    DrawCanvas.Margin = m_imageModeDrawCanvasMargin;
                    DrawCanvas.Clip = (Geometry)Resources["PhotoMemoClipB"];
                }
            }
            else
            {
                // 「メモの編集」は描画されない
                EditMemoLabel.Visibility = Visibility.Hidden;
                // 削除のパネルも描画されない
                DeleteControlLayoutPanel.Visibility = Visibility.Hidden;
                // 左側の背景は描画されない
                LeftSideControlLayoutPanel.Background = null;
                // 初期色は青色
                BlueMemoRadioButton.IsChecked = true;
            }

            // Runs after the default color was checked above, so an image path overrides it:
            // SetImageMode unchecks all color and shape buttons and hides the selection panel. If
            // the image cannot be read, the window keeps its current state and a message is shown.
            if (!string.IsNullOrEmpty(baseImagePath))
            {
                // 画像モードにする
                SetImageMode(baseImagePath);
            }

            // 解像度変更時の挙動
            SystemEventsWrapper.Instance.DisplaySettingsChanged += SystemEventsWrapper_DisplaySettingsChanged;
        }

        #endregion

        #region Event Override Methods

        /// <summary>
        /// Detaches from the shared SystemEventsWrapper instance, so a closed window no longer
        /// handles display changes and is not kept reachable through the event.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            SystemEventsWrapper.Instance.DisplaySettingsChanged -= SystemEventsWrapper_DisplaySettingsChanged;
            base.OnClosed(e);
        }

        /// <summary>
        /// Reacts to a display-setting change: depending on whether there are edits and which
        /// messages the resources define, it either closes the main window, optionally saving
        /// first, or rescales this window to the new work area. An empty message string switches
        /// that option off.
        /// </summary>
        private void SystemEventsWrapper_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Queued on the window's dispatcher at Input priority, so controls are touched on the
            // window's own thread whichever thread raised the event.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // 編集中のメモの場合
                if (ResetButton.IsEnabled)
                {
                    // ResetButton is enabled only after text or a stroke was entered, so this
                    // branch means there are unsaved edits.
                    if (!string.IsNullOrEmpty(StringResourceManager.Instance.ApplicationResources.SaveExitOnResolutionChangedMessage))
                    {
                        // 「編集内容を保存して終了」のメッセージがある場合、
                        // 「はい」なら編集内容を反映してメインウィンドウを閉じる
                        // 「いいえ」なら編集中の内容を破棄してメインウィンドウを閉じる

                        if (m_exitMessageShown)
                        {
                            // The event can arrive several times, and the resize step below can
                            // queue this handler again; the flag lets only the first call show a
                            // message and close.
                            return;
                        }
                        m_exitMessageShown = true;

                        // Yes saves first and No discards; either way the main window is then
                        // closed. A new note whose save succeeded is inserted at index 0 of the
                        // note list.
                        if (MessageBox.Show(this, StringResourceManager.Instance.ApplicationResources.SaveExitOnResolutionChangedMessage, StringResourceManager.Instance.ApplicationResources.SaveExitOnResolutionChangedMessageCaption, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            // 保存に成功し、新規メモだったら
                            if (SaveMemo() && m_isNewMemo)
                            {
                                // 新規メモをメモ一覧に追加
                                MemoDataManager.Instance.Items.Insert(0, m_memoData);
                            }
                        }

                        // メインウィンドウを閉じる
                        Application.Current.MainWindow.Close();
                        return;
                    }
                    else if (!string.IsNullOrEmpty(StringResourceManager.Instance.ApplicationResources.ExitOnResolutionChangedMessage))
                    {
                        // 「編集内容を保存して終了」のメッセージがなく、「解像度の変更で終了」のメッセージがある場合、
                        // 編集中の内容を破棄してメインウィンドウを閉じる

                        if (m_exitMessageShown)
                        {
                            return;
                        }
                        m_exitMessageShown = true;

                        // Informational only: nothing is saved, so the edits are discarded when
                        // the main window closes.
                        MessageBox.Show(this, StringResourceManager.Instance.ApplicationResources.ExitOnResolutionChangedMessage, StringResourceManager.Instance.ApplicationResources.ExitOnResolutionChangedMessageCaption);

                        // メインウィンドウを閉じる
                        Application.Current.MainWindow.Close();
                        return;
                    }
                }
                // 新規メモ、または編集中でないメモの場合
                else if (!string.IsNullOrEmpty(StringResourceManager.Instance.ApplicationResources.ExitOnResolutionChangedMessage))
                {
                    // 「解像度の変更で終了」のメッセージがある場合、
                    // メインウィンドウを閉じる

                    if (m_exitMessageShown)
                    {
                        return;
                    }
                    m_exitMessageShown = true;

                    // Same as the branch above, for a window without edits.
                    MessageBox.Show(this, StringResourceManager.Instance.ApplicationResources.ExitOnResolutionChangedMessage, StringResourceManager.Instance.ApplicationResources.ExitOnResolutionChangedMessageCaption);

                    // メインウィンドウを閉じる
                    Application.Current.MainWindow.Close();
                    return;
                }

                // 終了しない場合
                // メモ編集ウィンドウを等倍だと大きすぎるので、リサイズする

                // ワーキングエリア
                var workArea = SystemParameters.WorkArea;
                // ウィンドウの最大サイズ
                var maxSize = workArea.Size;
                // 少し余裕を持たせる
                maxSize.Width *= 0.8;
                // The work area is shrunk to 80% to leave a margin; the layout is designed at
                // RootGrid's fixed Width and Height and scaled as a whole.
                maxSize.Height *= 0.8;
                // 縮小率
                var zoomRatio = Math.Min(maxSize.Width / RootGrid.Width, maxSize.Height / RootGrid.Height);
                // ウィンドウ全体のサイズ
                var newWindowSize = new Size((int)(RootGrid.Width * zoomRatio), (int)(RootGrid.Height * zoomRatio));
                // Example: a 1920 x 1040 work area and a 1600 x 1200 RootGrid give a limit of 1536
                // x 832 and ratios 0.96 and about 0.693, so zoom is 0.693 and the window becomes
                // 1109 x 832 after truncation to int; the size check below compares against these
                // whole numbers.
                Width = newWindowSize.Width;
                Height = newWindowSize.Height;
                // Centers the window inside the work area, which need not start at 0,0; with the
                // example above Left = (1920 - 1109) / 2 = 405.5.
                Left = workArea.Left + (workArea.Width - Width) / 2;
                Top = workArea.Top + (workArea.Height - Height) / 2;
                // フォントは変えられないので、拡大や縮小でしのぐ
                RootGrid.LayoutTransform = new ScaleTransform(zoomRatio, zoomRatio);

                // サイズの確定を待って、実際のサイズが設定したサイズと異なっていれば
                // もう一度調整する

                Dispatcher.BeginInvoke(new Action<Size>(windowSize =>
                {
                    // Once layout has run, if the window did not end up at the requested size the
                    // whole handler runs again with the current work area; when the sizes match,
                    // nothing more is queued.
                    if (ActualWidth != windowSize.Width || ActualHeight != windowSize.Height)
                    {
                        SystemEventsWrapper_DisplaySettingsChanged(this, EventArgs.Empty);
                    }
                }), System.Windows.Threading.DispatcherPriority.Input, newWindowSize);
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Swaps language-specific button artwork into the shared brushes and fills all texts
        /// before the base Initialized event is raised, then fits the window to the work area the
        /// same way the display-change handler does.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            // ボタン画像を言語に合わせて更新
            ImageBrush saveButtonNormalBrush = (ImageBrush)Resources["SaveButtonBrushN"];
            // These brushes are window resources; changing their ImageSource changes every button
            // that paints with them.
            ImageBrush saveButtonFocusedBrush = (ImageBrush)Resources["SaveButtonBrushF"];
            ImageBrush saveButtonPushedBrush = (ImageBrush)Resources["SaveButtonBrushP"];
            ImageBrush cancelButtonNormalBrush = (ImageBrush)Resources["CancelButtonBrushN"];
            ImageBrush cancelButtonFocusedBrush = (ImageBrush)Resources["CancelButtonBrushF"];
            ImageBrush cancelButtonPushedBrush = (ImageBrush)Resources["CancelButtonBrushP"];
            ImageBrush deleteButtonNormalBrush = (ImageBrush)Resources["DeleteButtonBrushN"];
            ImageBrush deleteButtonFocusedBrush = (ImageBrush)Resources["DeleteButtonBrushF"];
            ImageBrush deleteButtonPushedBrush = (ImageBrush)Resources["DeleteButtonBrushP"];
            ImageBrush resetButtonNormalBrush = (ImageBrush)Resources["ResetButtonBrushN"];
            ImageBrush resetButtonFocusedBrush = (ImageBrush)Resources["ResetButtonBrushF"];
            ImageBrush resetButtonPushedBrush = (ImageBrush)Resources["ResetButtonBrushP"];
            ImageBrush resetButtonDisabledBrush = (ImageBrush)Resources["ResetButtonBrushD"];

            // Japanese UI cultures get a dedicated image set for every button; other cultures get
            // a dedicated save image, while cancel, delete and reset share one set of base images
            // and carry their text through the labels set below.
            if (CultureInfo.CurrentUICulture.Name.StartsWith(Properties.Resources.JapaneseCultureName))
            {
                saveButtonNormalBrush.ImageSource = (BitmapImage)Resources["SaveButtonImageNJ"];
                saveButtonFocusedBrush.ImageSource = (BitmapImage)Resources["SaveButtonImageFJ"];
                saveButtonPushedBrush.ImageSource = (BitmapImage)Resources["SaveButtonImagePJ"];
                cancelButtonNormalBrush.ImageSource = (BitmapImage)Resources["CancelButtonImageNJ"];
                cancelButtonFocusedBrush.ImageSource = (BitmapImage)Resources["CancelButtonImageFJ"];
                cancelButtonPushedBrush.ImageSource = (BitmapImage)Resources["CancelButtonImagePJ"];
                deleteButtonNormalBrush.ImageSource = (BitmapImage)Resources["DeleteButtonImageNJ"];
                deleteButtonFocusedBrush.ImageSource = (BitmapImage)Resources["DeleteButtonImageFJ"];
                deleteButtonPushedBrush.ImageSource = (BitmapImage)Resources["DeleteButtonImagePJ"];
                resetButtonNormalBrush.ImageSource = (BitmapImage)Resources["ResetButtonImageNJ"];
                resetButtonFocusedBrush.ImageSource = (BitmapImage)Resources["ResetButtonImageFJ"];
                resetButtonPushedBrush.ImageSource = (BitmapImage)Resources["ResetButtonImagePJ"];
                resetButtonDisabledBrush.ImageSource = (BitmapImage)Resources["ResetButtonImageDJ"];
            }
            else
            {
                // One bitmap per button state, shared by three buttons.
                BitmapImage baseNormalImage = (BitmapImage)Resources["ButtonBaseImageNE"];
                BitmapImage baseFocusedImage = (BitmapImage)Resources["ButtonBaseImageFE"];
                BitmapImage basePushedImage = (BitmapImage)Resources["ButtonBaseImagePE"];
                BitmapImage baseDisabledImage = (BitmapImage)Resources["ButtonBaseImageDE"];

                saveButtonNormalBrush.ImageSource = (BitmapImage)Resources["SaveButtonImageNE"];
                saveButtonFocusedBrush.ImageSource = (BitmapImage)Resources["SaveButtonImageFE"];
                saveButtonPushedBrush.ImageSource = (BitmapImage)Resources["SaveButtonImagePE"];
                cancelButtonNormalBrush.ImageSource = baseNormalImage;
                cancelButtonFocusedBrush.ImageSource = baseFocusedImage;
                cancelButtonPushedBrush.ImageSource = basePushedImage;
                deleteButtonNormalBrush.ImageSource = baseNormalImage;
                deleteButtonFocusedBrush.ImageSource = baseFocusedImage;
                deleteButtonPushedBrush.ImageSource = basePushedImage;
                resetButtonNormalBrush.ImageSource = baseNormalImage;
                resetButtonFocusedBrush.ImageSource = baseFocusedImage;
                resetButtonPushedBrush.ImageSource = basePushedImage;
                resetButtonDisabledBrush.ImageSource = baseDisabledImage;
            }

            // ウィンドウのテキストを言語に合わせて更新
            Title = StringResourceManager.Instance.MemoEditWindowResources.Title;
            // All visible strings come from the localized resource manager, so the markup holds no
            // text of its own.
            TitleLabel.Text = StringResourceManager.Instance.MemoEditWindowResources.Title;
            NewMemoLabel.Text = StringResourceManager.Instance.MemoEditWindowResources.NewMemoLabelText;
            EditMemoLabel.Text = StringResourceManager.Instance.MemoEditWindowResources.EditMemoLabelText;
            SaveButtonTextLabel.Text = StringResourceManager.Instance.MemoEditWindowResources.SaveButtonText;
            CancelButton.Content = StringResourceManager.Instance.MemoEditWindowResources.CancelButtonText;
            DeleteButtonTextLabel.Text = StringResourceManager.Instance.MemoEditWindowResources.DeleteButtonText;
            DeleteDescriptionLabel.Text = StringResourceManager.Instance.MemoEditWindowResources.DeleteDescriptionLabelText;
            ResetButtonTextLabel.Text = StringResourceManager.Instance.MemoEditWindowResources.ResetButtonText;
            MemoSelectionLabel.Text = StringResourceManager.Instance.MemoEditWindowResources.MemoSelectionAreaLabelText;
            MemoColorLabel.Text = StringResourceManager.Instance.MemoEditWindowResources.MemoColorLabelText;
            MemoShapeLabel.Text = StringResourceManager.Instance.MemoEditWindowResources.MemoShapeLabelText;
            PenColorLabel.Text = StringResourceManager.Instance.MemoEditWindowResources.PenColorSelectionAreaLabelText;

            // ウィンドウサイズの調整
            // ワーキングエリア
            var workArea = SystemParameters.WorkArea;
            // Same 80% fit as in SystemEventsWrapper_DisplaySettingsChanged, but without
            // truncating to whole numbers and without checking the resulting size.
            var maxSize = workArea.Size;
            // 少し余裕を持たせる。
            maxSize.Width *= 0.8;
            maxSize.Height *= 0.8;
            // 縮小率
            var zoomRatio = Math.Min(maxSize.Width / RootGrid.Width, maxSize.Height / RootGrid.Height);
            Width = RootGrid.Width * zoomRatio;
            Height = RootGrid.Height * zoomRatio;
            Left = workArea.Left + (workArea.Width - Width) / 2;
            Top = workArea.Top + (workArea.Height - Height) / 2;
            // Scaling the root grid rather than resizing its parts keeps fonts and layout
            // proportions intact at any zoom.
            RootGrid.LayoutTransform = new ScaleTransform(zoomRatio, zoomRatio);

            base.OnInitialized(e);
        }

        #endregion

        #region Methods

        /// <summary>
        /// 画像ファイルのパスを指定して<see cref="T:System.Windows.Media.ImageBrush"/>オブジェクトを作成します。
        /// </summary>
        /// <param name="path">画像ファイルのパス</param>
        /// <returns><paramref name="path"/>が指定されていないか、ファイルが見つからないか、読み込みに失敗した場合は<see langword="null"/>。</returns>
        private static ImageBrush CreateImageBrush(string path)
        {
            // The result stays null for an empty path, a missing file, or any read or decode
            // error, so the caller gets no background rather than an exception.
            ImageBrush brush = null;
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                try
                {
                    BitmapDecoder decoder;
                    // The share flags let other processes read, write or delete the file while it
                    // is open here.
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                    {
                        // IgnoreImageCache forces a fresh decode, so an image rewritten at the
                        // same path is not served from the WPF image cache.
                        decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.Default);
                        // The brush is built from the first frame while the stream is still open;
                        // Uniform stretch keeps the aspect ratio inside the panel.
                        brush = new ImageBrush(MiscellaneousHelper.GetScaleTransformedBitmap(decoder.Frames[0], 0, 0, true));
                        brush.Stretch = Stretch.Uniform;
                    }
                }
                catch (Exception ex)
                {
                    // Failures are only traced as warnings.
                    ApplicationTraceSource.TraceEvent(TraceEventType.Warning, 0, ex.ToString());
                }
            }
            return brush;
        }

        /// <summary>
        /// 画像モードにする
        /// </summary>
        private void SetImageMode(string path)
        {
            // Reads the first frame of the image, chooses layout A for landscape and B otherwise,
            // and switches the canvas, background and memo type to photo mode; opening and
            // decoding happen before any control is changed, so a failure there leaves the mode as
            // it was and shows a message.
            try
            {
                BitmapDecoder decoder;
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                {
                    decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.Default);
                    BitmapSource source = MiscellaneousHelper.GetScaleTransformedBitmap(decoder.Frames[0], 0, 0, true);

                    // Example: 800 x 600 is wider than tall and uses A; 600 x 800 and a square 600
                    // x 600 both use B.
                    if (source.PixelWidth > source.PixelHeight)
                    {
                        // 横の方が長い場合は、画像モードAで表示する
                        MemoRootPanel.Background = (Brush)Resources["PhotoMemoBrushA"];
                        MemoImageA.Source = source;
                        MemoImageB.Source = null;
                        MemoImageAreaA.Visibility = Visibility.Visible;
                        MemoImageAreaB.Visibility = Visibility.Hidden;
                        DrawCanvas.Clip = (Geometry)Resources["PhotoMemoClipA"];
                        // m_memoType is what SaveMemo later stores as the note type.
                        m_memoType = MemoType.PhotoA;
                    }
                    else
                    {
                        // 縦の方が長い場合は、画像モードBで表示する
                        MemoRootPanel.Background = (Brush)Resources["PhotoMemoBrushB"];
                        MemoImageA.Source = null;
                        MemoImageB.Source = source;
                        MemoImageAreaA.Visibility = Visibility.Hidden;
                        MemoImageAreaB.Visibility = Visibility.Visible;
                        DrawCanvas.Clip = (Geometry)Resources["PhotoMemoClipB"];
                        m_memoType = MemoType.PhotoB;
                    }
                    // Zero margin plus the clip from the resources restrict ink to the photo frame
                    // shape.
                    DrawCanvas.Margin = m_imageModeDrawCanvasMargin;
                    // Setting IsChecked to false raises Unchecked, not Checked, so these lines do
                    // not run SetMemoBackground and undo photo mode.
                    BlueMemoRadioButton.IsChecked = false;
                    GreenMemoRadioButton.IsChecked = false;
                    PinkMemoRadioButton.IsChecked = false;
                    SquareMemoRadioButton.IsChecked = false;
                    CircleMemoRadioButton.IsChecked = false;
                    FlowerMemoRadioButton.IsChecked = false;
                    // Hiding the panel prevents picking a color or shape, which would call
                    // SetMemoBackground and leave photo mode.
                    MemoSelectionPanel.Visibility = Visibility.Hidden;
                    RootGrid.Background = (Brush)Resources["BaseBrushB"];
                }
            }
            catch (Exception ex)
            {
                ApplicationTraceSource.TraceEvent(TraceEventType.Warning, 0, ex.ToString());
                MessageBox.Show(this, StringResourceManager.Instance.ApplicationResources.CannotUseImageFileMessage, StringResourceManager.Instance.ApplicationResources.CannotUseImageFileMessageCaption);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Starts a window drag when the press lands on the title area; OnMouseMove and
        /// OnMouseLeftButtonUp complete it.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // タイトル部分の上でマウスが押された場合はメモ編集ウィンドウを移動する
            Point position = e.GetPosition(TitleGrid);
            // The rectangle is built from the title grid's own rendered size, so (0,0) is its
            // top-left corner and a press outside it fails Contains.
            Rect titleRange = new Rect(TitleGrid.RenderSize);

            if (titleRange.Contains(position))
            {
                // マウスが押されたと判断
                m_movingWindow = true;

                // マウスカーソルの初期位置を記録
                m_moveWindowStartMousePosition = PointToScreen(e.GetPosition(this));

                // ウィンドウの初期位置を記録
                m_moveWindowStartPosition = new Point(Left, Top);

                // The cursor is confined to the work area for the duration of the drag.
                var workArea = SystemParameters.WorkArea;
                // Right and Bottom go into the Width and Height slots because the native RECT
                // holds edges, not sizes.
                var rect = new Int32Rect((int)workArea.X, (int)workArea.Y, (int)workArea.Right, (int)workArea.Bottom);
                // Capture keeps move and release events coming to this window even when the cursor
                // leaves it.
                ClipCursor(ref rect);

                // ウィンドウをキャプチャ
                CaptureMouse();
            }

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // New position = start position + mouse delta in screen coordinates; example: Left 100
            // at the start and the cursor moved from x 500 to 530 gives Left 130.
            if (m_movingWindow)
            {
                // メモ編集ウィンドウを移動
                var moveWindowDestinationMousePosition = PointToScreen(e.GetPosition(this));
                Left = m_moveWindowStartPosition.X + moveWindowDestinationMousePosition.X - m_moveWindowStartMousePosition.X;
                Top = m_moveWindowStartPosition.Y + moveWindowDestinationMousePosition.Y - m_moveWindowStartMousePosition.Y;
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Runs for every left release, not only after a drag, and always releases the cursor clip
        /// and the mouse capture.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // メモ編集ウィンドウの移動終了
            m_movingWindow = false;

            ClipCursor(IntPtr.Zero);

            // キャプチャ解除
            ReleaseMouseCapture();

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// メモ編集ウィンドウを閉じる
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes without saving; a window shown with ShowDialog then returns false because
            // DialogResult was never set.
            Close();
        }

        private void MemoRootPanel_DragEnter(object sender, DragEventArgs e)
        {
            // 一つの画像ファイルでD&Dしているかどうか
            CheckDragData(e);
            // Handled keeps the drag event from reaching other elements, which could overwrite
            // Effects.
            e.Handled = true;
        }

        private void MemoRootPanel_DragOver(object sender, DragEventArgs e)
        {
            // 一つの画像ファイルでD&Dしているかどうか
            CheckDragData(e);
            e.Handled = true;
        }

        /// <summary>
        /// Offers a copy only for exactly one image file on a new note whose ink canvas is visible,
        /// which excludes text mode; anything else keeps None, which refuses the drop.
        /// </summary>
        private void CheckDragData(DragEventArgs e)
        {
            // Defaults to None so every early return refuses the drop.
            e.Effects = DragDropEffects.None;
            if (!m_isNewMemo || DrawCanvas.Visibility != Visibility.Visible)
            {
                // 新規メモではないか、手書きキャンバスが表示されていない場合は受け取れない
                return;
            }
            // GetData returns null when the dragged data holds no files, for example dragged text.
            string[] droppedFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (droppedFiles == null || droppedFiles.Length != 1)
            {
                // 一つの画像ファイルでのみ受け取る
                return;
            }
            if (MiscellaneousHelper.IsImageFile(droppedFiles[0]))
            {
                e.Effects = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Repeats the mode and single-file checks of CheckDragData; whether the file actually
        /// decodes is left to SetImageMode, which shows a message if it does not.
        /// </summary>
        private void MemoRootPanel_Drop(object sender, DragEventArgs e)
        {
            // 画像をドロップしているので、画像モードにする
            if (!m_isNewMemo || DrawCanvas.Visibility != Visibility.Visible)
            {
                // 新規メモではないか、手書きキャンバスが表示されていない場合は受け取れない
                return;
            }
            string[] droppedFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (droppedFiles == null || droppedFiles.Length != 1)
            {
                // 一つの画像ファイルでのみ受け取る
                return;
            }
            SetImageMode(droppedFiles[0]);
        }

        /// <summary>
        /// Any collected stroke counts as an edit, enabling reset and marking the note as edited
        /// for SystemEventsWrapper_DisplaySettingsChanged.
        /// </summary>
        private void DrawCanvas_StrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            // ストロークが入力されたらリセットを解禁
            ResetButton.IsEnabled = true;
        }

        /// <summary>
        /// Escape closes the window without saving, like the cancel button; Handled keeps the key
        /// from reaching the canvas.
        /// </summary>
        private void DrawCanvas_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // <ESC> が押されたら閉じる
            if (e.Key == Key.Escape)
            {
                this.Close();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Enforces the maximum line count by deleting the character before the caret until the
        /// text fits, then sets the reset button from whether any text remains.
        /// </summary>
        private void MemoTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 横文字数の制限
            if (m_textAdjusting)
            {
                // Assigning Text inside the loop raises TextChanged again; this flag makes that
                // nested call return at once.
                return;
            }

            int lines = StringResourceManager.Instance.MemoEditWindowResources.TextMemoMaximumLineCount;
            // Example: with a limit of 5 and a paste that yields 7 lines, characters before the
            // caret are removed one at a time until LineCount is 5.
            while (MemoTextBox.LineCount > lines)
            {
                m_textAdjusting = true;

                // 表示中の行数が最大行数以上になった場合は最後の文字を削除する
                // 画面外の行かどうかまで判断するのは面倒そうだから、LineIndexは使わずにCaretIndexを直接いじる
                int caretIndex = MemoTextBox.CaretIndex - 1;
                // Replacing Text does not keep the caret where it was, so it is restored
                // explicitly to keep removing from the same point.
                MemoTextBox.Text = MemoTextBox.Text.Remove(caretIndex, 1);
                MemoTextBox.CaretIndex = caretIndex;

                m_textAdjusting = false;
            }

            // Empty text disables reset, so a text note whose characters were all deleted counts
            // as unedited again.
            if (MemoTextBox.Text.Length > 0)
            {
                ResetButton.IsEnabled = true;
            }
            else
            {
                ResetButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Asks for confirmation; only Yes clears the text and all strokes.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(this, StringResourceManager.Instance.ApplicationResources.ResetEditConfirmationMessage, StringResourceManager.Instance.ApplicationResources.ResetEditConfirmationMessageCaption, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            // Clearing the text also raises TextChanged, which disables the reset button as well.
            MemoTextBox.Text = string.Empty;
            DrawCanvas.Strokes.Clear();

            ResetButton.IsEnabled = false;
        }

        /// <summary>
        /// ウィンドウ下部にある「削除」ボタンが押されたときの処理です。
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // A null callback turns Delete into a no-op.
            if (m_deleteMemoCallback == null)
            {
                return;
            }

            // The callback receives the note and this window; the window closes only when it
            // returns true.
            if (m_deleteMemoCallback(m_memoData, this))
            {
                // メモを削除してメモ編集ウィンドウを閉じる
                Close();
            }
        }

        /// <summary>
        /// Handles Checked from any color button: shows only the shape panel of that color, makes
        /// sure a shape is chosen, and rebuilds the note background, which also leaves photo mode.
        /// </summary>
        private void MemoColorRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // ラジオボタンがチェックの対象になる毎に、メモの背景色・形を再設定
            // ウィンドウ全体の見た目も変える
            // 色変更
            if (BlueMemoRadioButton.IsChecked == true)
            {
                BlueShapesLayoutPanel.Visibility = Visibility.Visible;
                GreenShapesLayoutPanel.Visibility = Visibility.Hidden;
                PinkShapesLayoutPanel.Visibility = Visibility.Hidden;
            }
            else if (GreenMemoRadioButton.IsChecked == true)
            {
                BlueShapesLayoutPanel.Visibility = Visibility.Hidden;
                GreenShapesLayoutPanel.Visibility = Visibility.Visible;
                PinkShapesLayoutPanel.Visibility = Visibility.Hidden;
            }
            else if (PinkMemoRadioButton.IsChecked == true)
            {
                BlueShapesLayoutPanel.Visibility = Visibility.Hidden;
                GreenShapesLayoutPanel.Visibility = Visibility.Hidden;
                PinkShapesLayoutPanel.Visibility = Visibility.Visible;
            }

            // Only the three named shape buttons are tested; checking Square also raises
            // MemoShapeRadioButton_Checked on its panel, which acts only if that panel is visible.
            if (SquareMemoRadioButton.IsChecked != true
                && CircleMemoRadioButton.IsChecked != true
                && FlowerMemoRadioButton.IsChecked != true)
            {
                // デフォルトは「四角」
                SquareMemoRadioButton.IsChecked = true;
            }

            SetMemoBackground();
            e.Handled = true;
        }

        /// <summary>
        /// The handler is attached to each shape panel, so sender is the panel rather than the
        /// button; only the visible panel reacts, selecting its matching color before rebuilding
        /// the background.
        /// </summary>
        private void MemoShapeRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // 「メモ形セレクタ」のラジオボタンがチェックされた時に、対応するメモ色を選択して、メモの背景色・形を再設定
            Panel shapesLayoutPanel = sender as Grid;
            if (shapesLayoutPanel != null && shapesLayoutPanel.Visibility == Visibility.Visible)
            {
                if (shapesLayoutPanel == BlueShapesLayoutPanel)
                {
                    BlueMemoRadioButton.IsChecked = true;
                }
                else if (shapesLayoutPanel == GreenShapesLayoutPanel)
                {
                    GreenMemoRadioButton.IsChecked = true;
                }
                else if (shapesLayoutPanel == PinkShapesLayoutPanel)
                {
                    PinkMemoRadioButton.IsChecked = true;
                }
                SetMemoBackground();
            }
        }

        /// <summary>
        /// メモの背景色・形を再設定
        /// </summary>
        /// <remarks>現在の実装では、メモの色・形を設定するラジオボタンがチェックされた時に実行。</remarks>
        private void SetMemoBackground()
        {
            // メモ色・形セレクタの背景色・形の部分の設定
            Brush background = null;
            // The visible shape panel identifies the chosen color, and the checked button in it
            // carries the finished background brush in its Tag.
            Panel selectedShapesLayoutPanel = null;

            // 現在選択されているメモ色を調べる
            if (BlueShapesLayoutPanel.Visibility == Visibility.Visible)
            {
                selectedShapesLayoutPanel = BlueShapesLayoutPanel;
            }
            else if (GreenShapesLayoutPanel.Visibility == Visibility.Visible)
            {
                selectedShapesLayoutPanel = GreenShapesLayoutPanel;
            }
            else if (PinkShapesLayoutPanel.Visibility == Visibility.Visible)
            {
                selectedShapesLayoutPanel = PinkShapesLayoutPanel;
            }

            // メモ色が選択されている場合は、選択されているメモ形のブラシを使う
            if (selectedShapesLayoutPanel != null)
            {
                // 現在選択されているメモ形を調べる
                foreach (UIElement element in selectedShapesLayoutPanel.Children)
                {
                    var radioBtn = element as RadioButton;
                    if (radioBtn != null && radioBtn.IsChecked.HasValue && radioBtn.IsChecked.Value)
                    {
                        // メモの色と形の選択結果
                        background = radioBtn.Tag as Brush;
                        // A Tag that is not a Brush yields null, leaving the note panel without a
                        // background.
                        break;
                    }
                }
            }

            // Leaving photo mode: restore the normal margin, drop the clip and clear both photo
            // areas so the saved image holds no leftover photo.
            DrawCanvas.Margin = m_normalModeDrawCanvasMargin;
            DrawCanvas.Clip = null;

            MemoImageA.Source = null;
            MemoImageB.Source = null;
            MemoImageAreaA.Visibility = Visibility.Hidden;
            MemoImageAreaB.Visibility = Visibility.Hidden;

            // Back to Normal, so SaveMemo reads the color buttons for a new note.
            m_memoType = MemoType.Normal;

            MemoSelectionPanel.Visibility = Visibility.Visible;
            // Photo mode and existing notes use BaseBrushB; the color-and-shape mode uses
            // BaseBrush.
            RootGrid.Background = (Brush)Resources["BaseBrush"];

            MemoRootPanel.Background = background;
        }

        /// <summary>
        /// Applies the chosen color to both ink and text, since only one of them is visible in a
        /// given mode.
        /// </summary>
        private void PenColorRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Checked events raised before the window finishes initializing are ignored.
            if (!IsInitialized)
            {
                return;
            }
            // 文字色変更
            var radioButton = e.OriginalSource as RadioButton;
            // OriginalSource is the button that was checked; its Foreground must be a
            // SolidColorBrush for this cast to succeed.
            DrawCanvas.DefaultDrawingAttributes.Color = ((SolidColorBrush)radioButton.Foreground).Color;
            MemoTextBox.Foreground = radioButton.Foreground;
            e.Handled = true;
        }

        /// <summary>
        /// メモの編集処理を確定します。
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is set only on a successful save; on failure SaveMemo has already shown
            // a message and the window stays open for another try.
            if (SaveMemo())
            {
                // For a window shown with ShowDialog, setting DialogResult closes it and makes
                // ShowDialog return true.
                DialogResult = true;
            }
        }

        #endregion

        #region Save Draw Canvas Methods

        /// <summary>
        /// Writes the image and, for a new note, its type and color; existing notes keep their
        /// stored type and color and only have their image file rewritten. Any exception is traced,
        /// reported in a message box, and turned into a false result.
        /// </summary>
        private bool SaveMemo()
        {
            // 画像の保存
            try
            {
                // Type and color are assigned only after the file was written, so a failing write
                // leaves them unchanged.
                SaveMemoImage();

                // 入力された情報の取得
                if (m_isNewMemo)
                {
                    m_memoData.Type = m_memoType;
                    // Photo notes get no color here; their type alone describes them.
                    if (m_memoType == MemoType.Normal)
                    {
                        if (BlueMemoRadioButton.IsChecked == true)
                        {
                            m_memoData.Color = MemoColor.Blue;
                        }
                        else if (GreenMemoRadioButton.IsChecked == true)
                        {
                            m_memoData.Color = MemoColor.Green;
                        }
                        else if (PinkMemoRadioButton.IsChecked == true)
                        {
                            m_memoData.Color = MemoColor.Pink;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationTraceSource.TraceEvent(TraceEventType.Warning, 0, ex.ToString());
                MessageBox.Show(this, StringResourceManager.Instance.ApplicationResources.SaveMemoErrorMessage, StringResourceManager.Instance.ApplicationResources.SaveMemoErrorMessageCaption);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Renders the note panel and picks the target path: a new note gets a unique file name
        /// built from its creation time in the memo image folder, while an existing note overwrites
        /// the file it was loaded from.
        /// </summary>
        private void SaveMemoImage()
        {
            // 画像の保存
            var image = GetEditedMemoImage();
            if (m_isNewMemo)
            {
                // InvariantCulture keeps the file name independent of the user's regional format
                // settings.
                string fileName = string.Format(CultureInfo.InvariantCulture, Properties.Resources.MemoImageFileNameFormat, m_memoData.CreationTime, m_memoData.GetHashCode());
                m_memoData.ImagePath = MiscellaneousHelper.GetUniqueFilePath(MiscellaneousHelper.MemoImageFolderPath, fileName, Properties.Resources.MemoImageFileExtension);
            }
            SaveImage(m_memoData.ImagePath, image);
        }

        /// <summary>
        /// Creates the folder if needed and writes the bitmap as a single-frame PNG;
        /// FileMode.Create replaces any existing file.
        /// </summary>
        private static void SaveImage(string path, BitmapSource bitmap)
        {
            string dir = System.IO.Path.GetDirectoryName(path);
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }

            using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                encoder.Save(fileStream);
            }
        }

        /// <summary>
        /// Renders MemoRootPanel with its background, text, photo and ink into a bitmap, so the
        /// saved PNG is what the panel shows.
        /// </summary>
        private BitmapSource GetEditedMemoImage()
        {
            // メモの編集部分だけを画像として保存
            int width = (int)MemoRootPanel.ActualWidth;
            // Sizes are truncated to whole pixels; at 96 DPI one layout unit is one pixel, so a
            // 400.6 x 300.2 panel yields a 400 x 300 image.
            int height = (int)MemoRootPanel.ActualHeight;
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);

            bitmap.Render(MemoRootPanel);
            return bitmap;
        }

        #endregion
    }
}
