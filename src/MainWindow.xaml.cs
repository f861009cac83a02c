/*
 * Drives the main memo list window. On initialization it localizes the new-memo images and texts,
 * drops memos whose image file is gone, and sizes the window as a scaled copy of the fixed 1020 by
 * 680 RootGrid, with m_ratio holding the user's own scale. UpdatePage is the one place that maps
 * MemoDataManager.Instance.Items onto the eight memo buttons and the page controls; it caches
 * thumbnails by path and hands missing ones to the ThumbnailLoader, whose events fill them in.
 * Creating, editing, deleting, drag-reordering, dropping an image file, paging by button, timer or
 * flick, and resetting the order all change Items or the page index and then call UpdatePage.
 * Mouse handlers move and resize the window only in the normal state, a display change either
 * closes the window or re-clamps the scale, and closing waits for thumbnail loading to stop before
 * saving.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Com.Pelvitia.PC.TouchMemo.Properties;

namespace Com.Pelvitia.PC.TouchMemo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : CustomMaximizationWindowBase
    {
        /// <summary>
        /// 表示中MemoData列
        /// </summary>
        private IList<MemoData> m_currentMemoDataList;

        /// <summary>
        /// 現在表示中のページ番号
        /// </summary>
        private int m_currentPageIndex;

        /// <summary>
        /// パスとMemoThumbnailData間のマッピング
        /// </summary>
        private Dictionary<string, MemoThumbnailData> m_pathThumbnailDataDictionary;

        /// <summary>
        /// ローディング用イメージ
        /// </summary>
        private BitmapSource m_loadingImage;

        /// <summary>
        /// サムネイルローダー
        /// </summary>
        private ThumbnailLoader m_thumbnailLoader;

        /// <summary>
        /// メモボタンの配列
        /// </summary>
        private Control[] m_memoButtons;

        /// <summary>
        /// ページ番号ボタンの配列
        /// </summary>
        private RadioButton[] m_pageNumberRadioButtons;

        /// <summary>
        /// ページ中のメモ表示アイテム数
        /// </summary>
        private int m_memoItemCountInPage;

        /// <summary>
        /// ドラッグ画像表示用アドーナ
        /// </summary>
        private DragingDataImageAdorner m_dragingDataImageAdorner;

        /// <summary>
        /// メモ一覧マウスドラッグ時の座標
        /// </summary>
        private Point m_dragStartPoint;

        /// <summary>
        /// メモ一覧マウスドラッグ中フラグ
        /// </summary>
        private bool m_memoButtonDragStarting;

        /// <summary>
        /// 現在ドラッグ中に重なっているページ送りボタン
        /// </summary>
        private ButtonBase m_dragOverPageControlButton;

        /// <summary>
        /// ページ送りのためのタイマー
        /// </summary>
        private DispatcherTimer m_pageChangeTimer;

        /// <summary>
        /// 終了処理中フラグ
        /// </summary>
        private bool m_closing;

        /// <summary>
        /// ウィンドウ移動中フラグ
        /// </summary>
        private bool m_movingWindow;

        /// <summary>
        /// ウィンドウ移動開始時のマウス位置
        /// </summary>
        private Point m_moveWindowStartMousePosition;

        /// <summary>
        /// ウィンドウ移動開始時のウィンドウ位置
        /// </summary>
        private Point m_moveWindowStartPosition;

        /// <summary>
        /// ウィンドウ拡大率
        /// </summary>
        private double m_ratio;

        /// <summary>
        /// ウィンドウ最小倍率
        /// </summary>
        private double m_minRatio;

        /// <summary>
        /// ウィンドウ位置（ウィンドウ移動後）
        /// </summary>
        private Point m_prevLocation;

        /// <summary>
        /// ウィンドウサイズ変更中フラグ
        /// </summary>
        private bool m_sizeChangingWindow;

        /// <summary>
        /// ウィンドウサイズ変更開始時のマウス位置
        /// </summary>
        private Point m_startSizeChangingWindowMousePos;

        /// <summary>
        /// ウィンドウサイズ変更開始時のウィンドウサイズ
        /// </summary>
        private Size m_changingWindowStartSize;

        /// <summary>
        /// メモ編集中フラグ
        /// </summary>
        private bool m_editing;

        /// <summary>
        /// 解像度変更時の終了メッセージを表示中かどうか
        /// </summary>
        private bool m_exitMessageShown;

        /// <summary>
        /// デスクトップ上の表示可能領域に表示位置を制限
        /// </summary>
        /// <param name="lpRect">制限位置</param>
        /// <returns>成功なら<c>true</c>,失敗なら<c>false</c>。</returns>
        [DllImport("user32.dll")]
        private static extern bool ClipCursor(ref Int32Rect lpRect);

        /// <summary>
        /// Second entry point to the same user32 function; OnMouseLeftButtonUp passes IntPtr.Zero
        /// here, which under the Win32 contract removes the cursor confinement set through the
        /// Int32Rect overload when a window move began.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool ClipCursor(IntPtr lpRect);

        /// <summary>
        /// MainWindowクラスの新しいインスタンスを初期化します。
        /// </summary>
        public MainWindow()
        {
            // Loads the XAML tree; the named elements used throughout this class, such as
            // RootGrid, MemoButtonLayoutGrid and InsertionBar, exist only after this call.
            InitializeComponent();

            CanMinimize = false;

            // The subscription is held by a shared instance, so OnClosed must remove it; otherwise
            // the wrapper keeps this window reachable and keeps calling into it after it has
            // closed.
            SystemEventsWrapper.Instance.DisplaySettingsChanged += new EventHandler(SystemEventsWrapper_DisplaySettingsChanged);
        }

        /// <summary>
        /// ウィンドウが閉じられたときの処理を行います。
        /// </summary>
        /// <param name="e">イベント引数。</param>
        protected override void OnClosed(EventArgs e)
        {
            // A new delegate instance still removes the earlier subscription, because delegates
            // compare equal when they share target and method.
            SystemEventsWrapper.Instance.DisplaySettingsChanged -= new EventHandler(SystemEventsWrapper_DisplaySettingsChanged);

            base.OnClosed(e);
        }

        /// <summary>
        /// ユーザーがディスプレイの解像度を変更したときに発生します。
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void SystemEventsWrapper_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // The work is queued on the window's dispatcher at Input priority, so it runs on the
            // UI thread after pending input, whichever thread raised the event.
            Dispatcher.BeginInvoke(new Action(
            () =>
            {
                #region 解像度変更の際に、ウィンドウサイズを新しい解像度に合わせて調節する処理
                // A non-empty ExitOnResolutionChangedMessage switches the handler from resizing to
                // closing the window; the layout code below then never runs.
                if (!String.IsNullOrEmpty(StringResourceManager.Instance.ApplicationResources.ExitOnResolutionChangedMessage))
                {
                    // While a memo edit dialog is open (m_editing, set by EditMemo) the change is
                    // ignored entirely, so the window is not closed under the modal editor.
                    if (!m_editing)
                    {
                        if (m_exitMessageShown)
                        {
                            return;
                        }

                        // Set before the blocking MessageBox, so further display events that
                        // arrive while the box is up return early instead of stacking a second
                        // message.
                        m_exitMessageShown = true;

                        MessageBox.Show(this, StringResourceManager.Instance.ApplicationResources.ExitOnResolutionChangedMessage, StringResourceManager.Instance.ApplicationResources.ExitOnResolutionChangedMessageCaption);

                        // Close goes through OnClosing, which saves the memos unless a running
                        // thumbnail load postpones the close.
                        Close();
                    }

                    return;
                }

                // The work area excludes the taskbar; every size and position below is relative to
                // it rather than to the full screen.
                Rect workArea = SystemParameters.WorkArea;

                // 最小倍率を2分の1で計算し直し
                Size maxSize = workArea.Size;
                // The minimum scale lets the design size shrink to half the work area on its
                // tighter axis. For a 1920 by 1040 work area and the 1020 by 680 RootGrid:
                // min(960/1020, 520/680) = min(0.941, 0.765) = 0.765.
                m_minRatio = Math.Min(
                    maxSize.Width * 0.5 / RootGrid.Width,
                    maxSize.Height * 0.5 / RootGrid.Height);

                // 最大倍率を計算し直し
                double maxRatio = Math.Min(
                    maxSize.Width / RootGrid.Width,
                    maxSize.Height / RootGrid.Height);

                //リサイズフラグ
                bool resize = false;

                // m_ratio, the user's normal-state scale, is clamped into [m_minRatio, maxRatio];
                // the same work area gives maxRatio = min(1920/1020, 1040/680) = 1.529. The upper
                // clamp runs first, so if the two bounds ever crossed, the minimum would win.
                if (m_ratio > maxRatio)
                {
                    m_ratio = maxRatio;
                    resize = true;
                }
                if (m_ratio < m_minRatio)
                {
                    m_ratio = m_minRatio;
                    resize = true;
                }

                // The restore position is reset to the work area's top-left corner, so after a
                // display change OnNormalized places the window there rather than where it was
                // before maximizing.
                m_prevLocation = new Point(workArea.Left, workArea.Top);

                //フルスクリーン時はウィンドウサイズの自動更新
                double ratio = m_ratio;
                // A maximized window is drawn at maxRatio through the local copy only, leaving
                // m_ratio untouched so restoring later returns to the user's own size.
                if (WindowState == WindowState.Maximized && ratio != maxRatio)
                {
                    ratio = maxRatio;
                    resize = true;
                }

                // A mismatch between the requested and the actual size forces a resize even when
                // no ratio changed, so the layout is reapplied.
                if (this.Width != this.ActualWidth || this.Height != this.ActualHeight)
                {
                    resize = true;
                }

                if (resize)
                {
                    // The pixel size is truncated to whole numbers while the ScaleTransform keeps
                    // the fractional ratio; a ratio of 1.23 asks for 1254.6 by 836.4 and sets 1254
                    // by 836.
                    var size = new Size((int)(RootGrid.Width * ratio), (int)(RootGrid.Height * ratio));
                    Width = size.Width;
                    Height = size.Height;
                    RootGrid.LayoutTransform = new ScaleTransform(ratio, ratio);
                    // A follow-up check is queued at Input priority with the requested size; if
                    // layout has not produced that size by then, the whole handler runs again
                    // through the same path, repeating only while ActualWidth or ActualHeight keep
                    // differing from the request.
                    Dispatcher.BeginInvoke(
                        new Action<Size>(
                            (windowSize) =>
                            {
                                if (ActualWidth != windowSize.Width || ActualHeight != windowSize.Height)
                                {
                                    SystemEventsWrapper_DisplaySettingsChanged(this, EventArgs.Empty);
                                }
                            }
                        ),
                        DispatcherPriority.Input,
                        size
                    );
                }
                // A maximized window is recentred on every display change, since the new work area
                // may have moved or changed size.
                if (WindowState == WindowState.Maximized)//フルスクリーン時は毎回ディスプレイの真ん中に移動
                {
                    Left = workArea.Left + (workArea.Width - Width) / 2;
                    Top = workArea.Top + (workArea.Height - Height) / 2;
                }
                #endregion
            }
            ), DispatcherPriority.Input, null);
        }

        /// <summary>
        /// 画面の初期化を行います。
        /// </summary>
        /// <param name="e">イベント引数。</param>
        protected override void OnInitialized(EventArgs e)
        {
            // Keys compare ignoring case, so image paths that differ only in letter case share one
            // thumbnail entry.
            m_pathThumbnailDataDictionary = new Dictionary<string, MemoThumbnailData>(StringComparer.CurrentCultureIgnoreCase);

            // The six brushes are shared resources used by the new-memo button templates for their
            // default, mouse-over and pressed states; only their ImageSource is swapped by
            // language, so the templates themselves need no change.
            ImageBrush stylusMemoButtonBrushN = (ImageBrush)Resources["NewStylusMemoButtonBrushN"];
            ImageBrush stylusMemoButtonBrushF = (ImageBrush)Resources["NewStylusMemoButtonBrushF"];
            ImageBrush stylusMemoButtonBrushP = (ImageBrush)Resources["NewStylusMemoButtonBrushP"];
            ImageBrush textMemoButtonBrushN = (ImageBrush)Resources["NewTextMemoButtonBrushN"];
            ImageBrush textMemoButtonBrushF = (ImageBrush)Resources["NewTextMemoButtonBrushF"];
            ImageBrush textMemoButtonBrushP = (ImageBrush)Resources["NewTextMemoButtonBrushP"];

            // Issue: 要求言語と表示用カルチャの両方を、明示的に指定
            // 原因: ローカライズしていないOSとカルチャの組み合わせだと、
            // OS標準言語で暗黙的にResourceを取得してしまう。
            // 対策: コードで指定する用カルチャも、要求言語同様、表示用カルチャ優先とする
            if (CultureInfo.CurrentUICulture.Name.StartsWith(Properties.Resources.JapaneseCultureName))
            {
                // UI cultures whose name starts with the resource's Japanese culture name get the
                // J images; every other culture gets the E set.
                stylusMemoButtonBrushN.ImageSource = (BitmapImage)Resources["NewStylusMemoButtonImageNJ"];
                stylusMemoButtonBrushF.ImageSource = (BitmapImage)Resources["NewStylusMemoButtonImageFJ"];
                stylusMemoButtonBrushP.ImageSource = (BitmapImage)Resources["NewStylusMemoButtonImagePJ"];
                textMemoButtonBrushN.ImageSource = (BitmapImage)Resources["NewTextMemoButtonImageNJ"];
                textMemoButtonBrushF.ImageSource = (BitmapImage)Resources["NewTextMemoButtonImageFJ"];
                textMemoButtonBrushP.ImageSource = (BitmapImage)Resources["NewTextMemoButtonImagePJ"];
            }
            else
            {
                stylusMemoButtonBrushN.ImageSource = (BitmapImage)Resources["NewStylusMemoButtonImageNE"];
                stylusMemoButtonBrushF.ImageSource = (BitmapImage)Resources["NewStylusMemoButtonImageFE"];
                stylusMemoButtonBrushP.ImageSource = (BitmapImage)Resources["NewStylusMemoButtonImagePE"];
                textMemoButtonBrushN.ImageSource = (BitmapImage)Resources["NewTextMemoButtonImageNE"];
                textMemoButtonBrushF.ImageSource = (BitmapImage)Resources["NewTextMemoButtonImageFE"];
                textMemoButtonBrushP.ImageSource = (BitmapImage)Resources["NewTextMemoButtonImagePE"];
            }
            // All visible texts are read once here from StringResourceManager; nothing in this
            // class refreshes them later.
            Title = StringResourceManager.Instance.MainWindowResources.Title;
            TitleLabel.Text = StringResourceManager.Instance.MainWindowResources.Title;
            CloseLabel.Text = StringResourceManager.Instance.MainWindowResources.CloseButtonText;
            MaximizeLabel.Text = StringResourceManager.Instance.MainWindowResources.MaximizeButtonText;
            RestoreLabel.Text = StringResourceManager.Instance.MainWindowResources.RestoreButtonText;
            CreateNewMemoLabel.Text = StringResourceManager.Instance.MainWindowResources.CreateNewMemoLabelText;
            NewStylusMemoButton.Content = StringResourceManager.Instance.MainWindowResources.NewStylusMemoButtonText;
            NewTextMemoButton.Content = StringResourceManager.Instance.MainWindowResources.NewTextMemoButtonText;
            ResetOrderButton.Content = StringResourceManager.Instance.MainWindowResources.ResetOrderButtonText;

            // The loader reports each loaded thumbnail by path through
            // LoadThumbnailProgressChanged, which replaces the loading image in the cache, and
            // signals the end of a run through LoadThumbnailCompleted, which OnClosing relies on
            // to finish a postponed close.
            m_thumbnailLoader = new ThumbnailLoader();
            m_thumbnailLoader.Width = 200;
            m_thumbnailLoader.LoadThumbnailProgressChanged += new EventHandler<LoadThumbnailProgressChangedEventArgs>(ThumbnailLoader_LoadThumbnailProgressChanged);
            m_thumbnailLoader.LoadThumbnailCompleted += new EventHandler<System.ComponentModel.AsyncCompletedEventArgs>(ThumbnailLoader_LoadThumbnailCompleted);

            // During a memo drag, hovering over a page control for 800 ms turns the page; the
            // PageControlPanel drag handlers start the timer and each tick stops it, so one wait
            // yields one page change.
            m_pageChangeTimer = new DispatcherTimer(DispatcherPriority.Normal);
            m_pageChangeTimer.Interval = new TimeSpan(0, 0, 0, 0, 800);
            m_pageChangeTimer.Tick += new EventHandler(PageChangeTimer_Tick);

            // Must run before any UpdatePage call, because it fills m_memoButtons,
            // m_pageNumberRadioButtons and m_memoItemCountInPage, the divisor of UpdatePage's page
            // count.
            InitializeButtonList();

            //保存されそびれた不正なデータ（画像パスが存在しない）がある場合は除去
            var list = (from memo in MemoDataManager.Instance.Items where !File.Exists(memo.ImagePath) select memo).ToList();
            // The query was materialized with ToList first, because removing from Items while
            // enumerating a live query over it would break the enumeration.
            foreach (MemoData memo in list)
            {
                MemoDataManager.Instance.Items.Remove(memo);
            }
            // With no memos left there is no custom order to reset, so the flag is cleared and the
            // Loaded handler keeps the reset button hidden.
            if (MemoDataManager.Instance.Items.Count <= 0)
            {
                MemoDataManager.Instance.IsOrderChanged = false;
            }

            // Adorner setup and the first page fill wait for Loaded, when the adorner layer above
            // RootGrid and the memo button templates searched by UpdatePage are available.
            Loaded += (sender, arg) =>
            {
                try
                {
                    // The adorner draws the dragged memo's thumbnail at 70% opacity over RootGrid;
                    // it ignores hit testing so it never becomes a drop target, and stays hidden
                    // until MemoButton_PreviewMouseMove starts a drag.
                    m_dragingDataImageAdorner = new DragingDataImageAdorner(RootGrid);
                    m_dragingDataImageAdorner.Opacity = 0.7;
                    m_dragingDataImageAdorner.Visibility = Visibility.Hidden;
                    m_dragingDataImageAdorner.IsHitTestVisible = false;
                    m_dragingDataImageAdorner.ImageSize = new Size(118.5, 118.5);
                    AdornerLayer ad = AdornerLayer.GetAdornerLayer(RootGrid);
                    ad.Add(m_dragingDataImageAdorner);
                }
                catch
                {
                    // On any failure, such as GetAdornerLayer finding no layer, the adorner is
                    // dropped and drags go ahead without a preview image; every later use checks
                    // for null.
                    m_dragingDataImageAdorner = null;
                }

                // Always starts on the first page; UpdatePage clamps the index, so an empty list
                // still yields page 0.
                UpdatePage(MemoDataManager.Instance.Items, 0);

                // The reset button's visibility mirrors the stored order flag, so a custom order
                // saved earlier can still be reset after a restart.
                if (MemoDataManager.Instance.IsOrderChanged)
                {
                    ResetOrderButton.Visibility = Visibility.Visible;
                }
                else
                {
                    ResetOrderButton.Visibility = Visibility.Hidden;
                }
            };

            // Initial sizing starts the window at 80% of the work area on its tighter axis. For a
            // 1920 by 1040 work area: m_ratio = min(1536/1020, 832/680) = min(1.506, 1.224) =
            // 1.224, giving a window of about 1248 by 832 placed at left 336 plus the work area's
            // left edge.
            Rect workArea = SystemParameters.WorkArea;

            Size maxSize = workArea.Size;
            m_minRatio = Math.Min(
                maxSize.Width * 0.5 / RootGrid.Width,
                maxSize.Height * 0.5 / RootGrid.Height);

            maxSize.Width *= 0.8;
            maxSize.Height *= 0.8;
            m_ratio = Math.Min(
                maxSize.Width / RootGrid.Width,
                maxSize.Height / RootGrid.Height);

            Width = RootGrid.Width * m_ratio;
            Height = RootGrid.Height * m_ratio;
            Left = workArea.Left + (workArea.Width - Width) / 2;
            Top = workArea.Top + (workArea.Height - Height) / 2;

            // The whole layout is drawn at design size and scaled, so element sizes and positions
            // used elsewhere, such as the grid cells in CheckDragData, stay in RootGrid units
            // whatever the window size.
            RootGrid.LayoutTransform = new ScaleTransform(m_ratio, m_ratio);

            base.OnInitialized(e);
        }

        /// <summary>
        /// 終了前の処理
        /// </summary>
        /// <param name="e">イベント引数。</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // While thumbnails are still loading the close is cancelled and the loader is asked to
            // stop; ThumbnailLoader_LoadThumbnailCompleted then sees m_closing and calls Close
            // again, and that second pass reaches the save.
            if (m_thumbnailLoader.IsBusy)
            {
                m_closing = true;

                m_thumbnailLoader.CancelLoadThumbnailAsync();

                e.Cancel = true;
            }
            // Memos are saved only on a close that will go through and when App.ForceShuttingDown
            // is false; a postponed first attempt skips the save and leaves it to the retried
            // close.
            if (e.Cancel == false && ((App)Application.Current).ForceShuttingDown == false)
            {
                // キャンセルされていなければメモを保存
                MemoDataManager.Instance.Save();
            }
            base.OnClosing(e);
        }

        #region メイン画面共通
        /// <summary>
        /// ボタンリストを初期化します。
        /// </summary>
        private void InitializeButtonList()
        {
            //ボタン格納用リストの初期化
            m_memoItemCountInPage = MemoButtonLayoutGrid.ColumnDefinitions.Count * MemoButtonLayoutGrid.RowDefinitions.Count;
            // The page size is columns times rows, 4 by 2 = 8 in the XAML. Each Control child is
            // stored at column + row × column count, so the button at row 1, column 2 lands at
            // index 6, the same order UpdatePage fills; the InsertionBar Path is not a Control and
            // is skipped.
            m_memoButtons = new Control[m_memoItemCountInPage];
            foreach (UIElement element in MemoButtonLayoutGrid.Children)
            {
                if (element is Control)
                {
                    int column = Grid.GetColumn(element);
                    int row = Grid.GetRow(element);
                    if (row >= 0)
                    {
                        m_memoButtons[column + row * MemoButtonLayoutGrid.ColumnDefinitions.Count] = element as Control;
                    }
                }
            }

            int count = 0;
            // Page number buttons keep their order in the panel; UpdatePage relies on it to put
            // the current page on the middle one.
            m_pageNumberRadioButtons = new RadioButton[PageNumberRadioButtonLayoutPanel.Children.Count];
            foreach (UIElement element in PageNumberRadioButtonLayoutPanel.Children)
            {
                m_pageNumberRadioButtons[count++] = element as RadioButton;
            }
        }
        #endregion

        #region ウィンドウ制御

        /// <summary>
        /// ウィンドウ上でマウス デバイスの左ボタンが押されたときに発生します。
        /// </summary>
        /// <param name="e">イベント引数。</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Move and resize start only in the normal state; OnMaximized collapses MaximizePanel,
            // so a maximized window ignores both. The size grip wins over the title area.
            if (MaximizePanel.Visibility == Visibility.Visible) //通常画面サイズの場合のみ
            {
                Point sizeGripPanelMousePos = e.GetPosition(SizeGripPanel);
                Rect targetArea = new Rect(SizeGripPanel.RenderSize);

                Point titleMousePos = e.GetPosition(TitleGrid);
                Rect titleArea = new Rect(TitleGrid.RenderSize);

                //リサイズ領域上でクリックされたら、リサイズ開始
                if (targetArea.Contains(sizeGripPanelMousePos))
                {
                    // Start values are taken in screen coordinates, and the start size is the
                    // design size times m_ratio rather than ActualWidth, so resizing continues
                    // from the user's scale.
                    m_startSizeChangingWindowMousePos = PointToScreen(e.GetPosition(this));
                    m_changingWindowStartSize = new Size(RootGrid.Width * m_ratio, RootGrid.Height * m_ratio);
                    m_sizeChangingWindow = true;
                    // Capturing the mouse keeps moves outside the window flowing to OnMouseMove
                    // and delivers the release to OnMouseLeftButtonUp.
                    CaptureMouse();
                }

                //タイトル領域上でクリックされたら、移動開始
                else if (titleArea.Contains(titleMousePos))
                {
                    m_movingWindow = true;
                    m_moveWindowStartMousePosition = PointToScreen(e.GetPosition(this));
                    m_moveWindowStartPosition = new Point(Left, Top);

                    //カーソル位置制御
                    Rect systemWorkArea = SystemParameters.WorkArea;
                    // The four ints follow the Win32 RECT order left, top, right, bottom, so the
                    // work area's Right and Bottom go into the fields named Width and Height; the
                    // cursor then cannot leave the work area while the title is dragged.
                    Int32Rect aRect = new Int32Rect(
                        (int)systemWorkArea.X,
                        (int)systemWorkArea.Y,
                        (int)systemWorkArea.Right,
                        (int)systemWorkArea.Bottom);
                    // カーソルを制限する
                    ClipCursor(ref aRect);

                    // Capture ensures the release ends the move even when the pointer is over
                    // another element or outside the window.
                    CaptureMouse();
                }
            }

            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// マウス ポインターがこの要素上で (またはこの要素内の任意の要素上で) 移動したとき発生します。
        /// </summary>
        /// <param name="e">イベント引数。</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (m_movingWindow)
            {
                // The window follows the screen-space delta since the press: with the press at
                // (500, 20), the window at (300, 0) and the cursor now at (560, 45), the window
                // moves to (360, 25).
                Point pos = PointToScreen(e.GetPosition(this));
                Left = m_moveWindowStartPosition.X + pos.X - m_moveWindowStartMousePosition.X;
                Top = m_moveWindowStartPosition.Y + pos.Y - m_moveWindowStartMousePosition.Y;
            }
            else
            {
                //リサイズ領域上ではマウスカーソルを変更
                Point mousePos = e.GetPosition(SizeGripPanel);
                Rect targetArea = new Rect(SizeGripPanel.RenderSize);
                // The resize cursor shows whenever the pointer is over the grip or a resize is
                // under way, even after the pointer has left the grip mid-drag.
                if (targetArea.Contains(mousePos) || m_sizeChangingWindow)
                {
                    Cursor = Cursors.SizeNWSE;

                    //リサイズ領域上でドラッグ中の場合、ウィンドウサイズを変更
                    Point mousePosInMouseEvent = PointToScreen(e.GetPosition(this));
                    // The size is recomputed only while resizing and once the pointer has moved
                    // from the press point.
                    if (m_sizeChangingWindow && mousePosInMouseEvent != m_startSizeChangingWindowMousePos)
                    {
                        double diffX = mousePosInMouseEvent.X - m_startSizeChangingWindowMousePos.X;
                        double diffY = mousePosInMouseEvent.Y - m_startSizeChangingWindowMousePos.Y;

                        double width = m_changingWindowStartSize.Width + diffX;
                        double height = m_changingWindowStartSize.Height + diffY;

                        Rect workArea = SystemParameters.WorkArea;
                        // Width and height are clamped between 1 and the work area; the scale is
                        // the smaller axis ratio, so the 1020:680 proportion is kept, and never
                        // below m_minRatio. From a 1248 by 832 start, dragging by (+102, +30) asks
                        // for 1350 by 862: ratios 1.324 and 1.268, so m_ratio becomes 1.268 and
                        // the window about 1293 by 862.
                        Size clampedSize = new Size(Math.Max(1, Math.Min(workArea.Width, width)), Math.Max(1, Math.Min(workArea.Height, height)));
                        m_ratio = Math.Min(clampedSize.Width / RootGrid.Width, clampedSize.Height / RootGrid.Height);
                        m_ratio = Math.Max(m_minRatio, m_ratio);
                        Width = RootGrid.Width * m_ratio;
                        Height = RootGrid.Height * m_ratio;
                        RootGrid.LayoutTransform = new ScaleTransform(m_ratio, m_ratio);
                    }
                }
                else
                {
                    Cursor = Cursors.Arrow;
                }
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// ウィンドウ上でマウス デバイスの左ボタンが離されたときに発生します。
        /// </summary>
        /// <param name="e">イベント引数。</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Only the normal state started a move or resize, so only then is there anything to
            // end.
            if (MaximizePanel.Visibility == Visibility.Visible) //通常画面の場合のみ
            {
                if (m_sizeChangingWindow)
                {
                    m_sizeChangingWindow = false;
                    Cursor = Cursors.Arrow;
                }
                // Both modes end on any left-button release; ClipCursor with IntPtr.Zero removes
                // the confinement set when the move began, and capture is released so other
                // elements receive mouse input again.
                m_movingWindow = false;

                // カーソル位置制御解除
                ClipCursor(IntPtr.Zero);
                ReleaseMouseCapture();
            }

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// 終了ボタンクリック時の処理を行います。
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Goes through OnClosing, so a running thumbnail load postpones the close and the
            // memos are saved on the final pass.
            Close();
        }

        /// <summary>
        /// 最大化ボタンクリック時の処理を行います。
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void MaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// 元に戻すボタンクリック時の処理を行
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Normal;
        }

        /// <summary>
        /// 最大化された場の処理
        /// </summary>
        protected override void OnMaximized()
        {
            //ボタン表示切替え
            MaximizePanel.Visibility = Visibility.Collapsed;
            // Collapsing MaximizePanel also turns off window moving and resizing, because the
            // mouse handlers check its visibility; the current position is kept for OnNormalized.
            RestorePanel.Visibility = Visibility.Visible;

            // 元に戻すときに座標を再利用する
            m_prevLocation = new Point(Left, Top);

            //ウィンドウサイズを最大化
            var workArea = SystemParameters.WorkArea;
            Size maxSize = workArea.Size;
            // The window is scaled to fit the work area on its tighter axis, but the result stays
            // in a local, leaving m_ratio as the normal-state scale that OnNormalized restores.
            double ratioByMaxSize = Math.Min(
                maxSize.Width / RootGrid.Width,
                maxSize.Height / RootGrid.Height);

            Width = RootGrid.Width * ratioByMaxSize;
            Height = RootGrid.Height * ratioByMaxSize;
            // 画面の真ん中の位置に移動
            Left = workArea.Left + (workArea.Width - Width) / 2;
            Top = workArea.Top + (workArea.Height - Height) / 2;

            // Centering uses the computed size, so a letterboxed axis gets equal margins on both
            // sides.
            RootGrid.LayoutTransform = new ScaleTransform(ratioByMaxSize, ratioByMaxSize);
        }

        /// <summary>
        /// 通常に戻す時の処理。
        /// </summary>
        protected override void OnNormalized()
        {

            //ボタン表示切替え
            MaximizePanel.Visibility = Visibility.Visible;
            // The size comes back from m_ratio and the position from m_prevLocation, which
            // OnMaximized saved or a display change reset to the work area's corner.
            RestorePanel.Visibility = Visibility.Collapsed;

            //画面縮小率を復元前の値に回復する
            Width = RootGrid.Width * m_ratio;
            Height = RootGrid.Height * m_ratio;
            // 最大化する前の位置に移動
            Left = m_prevLocation.X;
            Top = m_prevLocation.Y;

            RootGrid.LayoutTransform = new ScaleTransform(m_ratio, m_ratio);
        }
        #endregion

        #region メモ新規作成

        /// <summary>
        /// 付箋メモボタンクリック時の処理を行います。
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void NewTextMemoButton_Click(object sender, RoutedEventArgs e)
        {
            // Marked handled so the click does not bubble further; the same holds for the stylus
            // button below.
            EditNewMemo(EditMode.TextMode, null);
            e.Handled = true;
        }

        /// <summary>
        /// 手書きメモボタンクリック時の処理を行います。
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void NewStylusMemoButton_Click(object sender, RoutedEventArgs e)
        {
            EditNewMemo(EditMode.StylusMode, null);
            e.Handled = true;
        }

        /// <summary>
        /// タッチメモ新規作成を行います。
        /// </summary>
        /// <param name="mode">編集画面の編集モード。</param>
        /// <param name="baseImagePath">新規メモ作成の元となるイメージのパス。</param>
        private void EditNewMemo(EditMode mode, string baseImagePath)
        {
            // A new memo starts with its alert date at the creation date's midnight and alerts
            // off. It enters Items only when the editor returns true, at index 0, the same
            // newest-first place ResetOrderButton_Click gives it, and page 0 is shown so it is
            // visible.
            MemoData memoData = new MemoData();//新規データの作成
            memoData.CreationTime = DateTime.Now;
            memoData.AlertDate = memoData.CreationTime.Date;
            memoData.IsAlertEnabled = false;
            if (EditMemo(mode, baseImagePath, memoData, true))
            {
                MemoDataManager.Instance.Items.Insert(0, memoData);
                UpdatePage(MemoDataManager.Instance.Items, 0);
            }
        }
        #endregion

        #region メモ参照/編集

        /// <summary>
        /// メモボタンクリック時の処理を行います。
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void MemoButton_Click(object sender, RoutedEventArgs e)
        {
            Button senderButton = sender as Button;
            if ((senderButton == null) || (senderButton.DataContext == null) || !(senderButton.DataContext is MemoThumbnailData))
            {
                return;
            }

            MemoThumbnailData thumbnailData = (MemoThumbnailData)senderButton.DataContext;

            // Existing memos always open in stylus mode. On success the cached thumbnail is set
            // back to the loading image, so UpdatePage queues the path again and the edited image
            // is shown.
            if (EditMemo(EditMode.StylusMode, null, thumbnailData.MemoData, false))
            {
                thumbnailData.Thumbnail = m_loadingImage;
                UpdatePage(MemoDataManager.Instance.Items, m_currentPageIndex);
            }

            // Handled is set whether or not the edit was accepted.
            e.Handled = true;
        }

        /// <summary>
        /// 指定したモードでメモを編集します。
        /// </summary>
        /// <param name="mode">編集画面の編集モード。</param>
        /// <param name="baseImagePath">新規メモ作成の際、元となるイメージのパス。</param>
        /// <param name="memoData">編集対象のMemoData。</param>
        /// <param name="isNewMemo">新規作成のメモであるかどうか。</param>
        /// <returns>成功なら<c>true</c>,失敗なら<c>false</c>。</returns>
        private bool EditMemo(EditMode mode, string baseImagePath, MemoData memoData, bool isNewMemo)
        {
            // m_editing stays true for the whole modal dialog, and
            // SystemEventsWrapper_DisplaySettingsChanged reads it to hold back its
            // close-on-resolution-change path. DeleteMemo is passed in so the editor deletes
            // through the same confirmation and cleanup as the list.
            m_editing = true;

            MemoEditWindow memoEditWindow = new MemoEditWindow(mode, baseImagePath, memoData, isNewMemo, DeleteMemo);
            memoEditWindow.Owner = this;

            bool? result = memoEditWindow.ShowDialog();

            m_editing = false;

            // ShowDialog returns null or false when the editor is closed without accepting; both
            // count as failure.
            return result.HasValue && result.Value;
        }
        #endregion

        #region メモ削除

        /// <summary>
        /// メモを削除します。
        /// </summary>
        /// <param name="memoData">削除するタッチメモデータ。</param>
        /// <param name="owner">メッセージ表示する所有者ウィンドウ。</param>
        /// <returns>成功なら<c>true</c>,失敗なら<c>false</c>。</returns>
        private bool DeleteMemo(MemoData memoData, Window owner)
        {
            // The confirmation defaults to No. On Yes the image file is deleted if present, but a
            // failure to delete is only logged; the memo is still taken out of the cache and the
            // list.
            bool result = false;
            //「このメモを削除しますか？」メッセージ表示
            if (MessageBox.Show(owner, StringResourceManager.Instance.ApplicationResources.DeleteMemoConfirmationMessage, StringResourceManager.Instance.ApplicationResources.DeleteMemoConfirmationMessageCaption, MessageBoxButton.YesNo, MessageBoxImage.None, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                //画像ファイルの削除
                if (File.Exists(memoData.ImagePath))
                {
                    try
                    {
                        File.Delete(memoData.ImagePath);
                    }
                    catch (Exception ex)
                    {
                        ApplicationTraceSource.TraceEvent(TraceEventType.Information, 0, ex.ToString());
                    }
                }
                // Dropping the cached entry means a later memo at the same path gets a fresh
                // thumbnail, and results still arriving for this path are ignored by
                // ThumbnailLoader_LoadThumbnailProgressChanged.
                m_pathThumbnailDataDictionary.Remove(memoData.ImagePath);
                MemoDataManager.Instance.Items.Remove(memoData);

                if (MemoDataManager.Instance.Items.Count <= 0)
                {
                    MemoDataManager.Instance.IsOrderChanged = false;
                    ResetOrderButton.Visibility = Visibility.Hidden;
                }

                //削除実行
                UpdatePage(MemoDataManager.Instance.Items, m_currentPageIndex);
                // UpdatePage clamps the page index, so removing the only memo on the last page
                // shows the page before it: with 9 memos on page index 1, deleting the ninth
                // leaves 8 memos, one page, and page index 0.
                result = true;
            }
            return result;
        }

        /// <summary>
        /// メモボタン内の削除ボタンクリック時の処理を行います。
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void DeleteMemoButton_Click(object sender, RoutedEventArgs e)
        {
            // Marking the click handled keeps it from bubbling to the enclosing memo button's
            // MemoButton_Click, which would otherwise open the editor for the memo just deleted.
            Button senderButton = (Button)sender;
            DeleteMemo(((MemoThumbnailData)senderButton.DataContext).MemoData, this);
            e.Handled = true;
        }

        #endregion

        #region サムネイル表示制御
        /// <summary>
        /// ページを更新します。
        /// </summary>
        /// <param name="dataList">表示するMemoDataの一覧。</param>
        /// <param name="pageIndex">表示するページ番号。</param>
        private void UpdatePage(IList<MemoData> dataList, int pageIndex)
        {
            //これまでの更新処理を中断
            m_thumbnailLoader.CancelLoadThumbnail();

            //ページ番号補正
            m_currentMemoDataList = dataList;
            // pageCount is a ceiling division: 17 memos at 8 per page give (17 + 7) / 8 = 3 pages.
            // An empty list gives 0 pages, so the clamp below first yields -1 and then 0.
            int pageCount = (m_currentMemoDataList.Count + m_memoItemCountInPage - 1) / m_memoItemCountInPage;
            if (pageIndex >= pageCount)
            {
                pageIndex = pageCount - 1;
            }
            if (pageIndex < 0)
            {
                pageIndex = 0;
            }
            m_currentPageIndex = pageIndex;

            //サムネイル描画
            List<string> imagePathList = new List<string>();

            //ボタンルックアップ
            Style blueTrashButtonBaseStyle = (Style)Resources["BlueTrashButtonBaseStyle"];
            Style greenTrashButtonBaseStyle = (Style)Resources["GreenTrashButtonBaseStyle"];
            Style pinkTrashButtonBaseStyle = (Style)Resources["PinkTrashButtonBaseStyle"];
            Style grayTrashButtonBaseStyle = (Style)Resources["GrayTrashButtonBaseStyle"];

            // Slot i on page p shows Items[p × 8 + i]; slots past the end of the list get a null
            // DataContext and are hidden, which is how CheckDragData tells empty slots apart.
            // Filled slots therefore always run from slot 0 without gaps.
            int dataIndex = pageIndex * m_memoItemCountInPage;
            for (int memoButtonIndex = 0; memoButtonIndex < m_memoItemCountInPage; memoButtonIndex++)
            {
                if (dataIndex < m_currentMemoDataList.Count)
                {
                    //MemoData及びサムネイル取得
                    MemoData memoData = m_currentMemoDataList[dataIndex++];
                    MemoThumbnailData thumbnailData;
                    // Thumbnail entries are cached per image path across pages, so paging back
                    // reuses loaded images; a new entry starts with the loading image.
                    if (!m_pathThumbnailDataDictionary.TryGetValue(memoData.ImagePath, out thumbnailData))
                    {
                        thumbnailData = new MemoThumbnailData(memoData);
                        thumbnailData.Thumbnail = m_loadingImage;
                        m_pathThumbnailDataDictionary[memoData.ImagePath] = thumbnailData;
                    }

                    //メモボタンのバインド
                    m_memoButtons[memoButtonIndex].DataContext = thumbnailData;
                    // The delete button is part of each memo button's template, so it is found by
                    // name within that template.
                    var button = m_memoButtons[memoButtonIndex].Template.FindName("DeleteMemoButton", m_memoButtons[memoButtonIndex]) as Button;
                    // Photo memos (PhotoA, PhotoB) always get the gray trash style whatever their
                    // color; otherwise Blue and Green map to their styles and every other color
                    // gets pink.
                    if (memoData.Type == MemoType.PhotoA || memoData.Type == MemoType.PhotoB)
                    {
                        // スタイルの設定
                        button.Style = grayTrashButtonBaseStyle;
                    }
                    else if (memoData.Color == MemoColor.Blue)
                    {
                        // スタイルの設定
                        button.Style = blueTrashButtonBaseStyle;
                    }
                    else if (memoData.Color == MemoColor.Green)
                    {
                        // スタイルの設定
                        button.Style = greenTrashButtonBaseStyle;
                    }
                    else
                    {
                        // スタイルの設定
                        button.Style = pinkTrashButtonBaseStyle;
                    }

                    //メモボタン表示
                    m_memoButtons[memoButtonIndex].Visibility = Visibility.Visible;

                    //サムネイル未取得時、サムネイル取得一覧に追加
                    if (thumbnailData.Thumbnail == null || thumbnailData.Thumbnail == m_loadingImage)
                    {
                        // Only memos still showing no thumbnail or the loading image are queued;
                        // the whole page's paths go to the loader in one call after the loop.
                        imagePathList.Add(memoData.ImagePath);
                    }
                }
                else
                {
                    //メモボタン非表示
                    m_memoButtons[memoButtonIndex].DataContext = null;
                    m_memoButtons[memoButtonIndex].Visibility = Visibility.Hidden;
                }
            }

            // サムネイルを読み込む
            if (imagePathList.Count > 0)
            {
                m_thumbnailLoader.LoadThumbnail(imagePathList);
            }

            //ページ制御の表示制御
            if (pageCount <= 1)
            {
                // With a single page, or none, the page controls are hidden and page turning by
                // drag hover is not possible.
                PageControlPanel.Visibility = Visibility.Hidden;
            }
            else
            {
                PageControlPanel.Visibility = Visibility.Visible;

                //ページ番号の設定
                int firstPageNumberForPageControl = pageIndex - m_pageNumberRadioButtons.Length / 2;
                // The current page sits on the middle of the 5 radio buttons, starting at
                // pageIndex − 2. On page index 0 of 3 the buttons stand for pages −2 to 2 and read
                // −1 to 3; only the ones reading 1 to 3 are visible, and 1 is checked.
                for (int i = 0; i < m_pageNumberRadioButtons.Length; i++)
                {
                    int pageNumber = firstPageNumberForPageControl + i;
                    m_pageNumberRadioButtons[i].Content = pageNumber + 1;
                    if (pageNumber == pageIndex)
                    {
                        // Turning a button on raises PageNumberRadioButton_Checked, which calls
                        // UpdatePage again with this same page index.
                        m_pageNumberRadioButtons[i].IsChecked = true;
                    }
                    else
                    {
                        m_pageNumberRadioButtons[i].IsChecked = false;
                    }
                    // Buttons for pages before the first or after the last are hidden, not
                    // removed, so the layout keeps the current page in the middle.
                    if (pageNumber >= 0 && pageNumber < pageCount)
                    {
                        m_pageNumberRadioButtons[i].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        m_pageNumberRadioButtons[i].Visibility = Visibility.Hidden;
                    }
                }

                //「前ページへ」「次ページへ」の表示制御
                if (pageIndex <= 0)
                {
                    // The previous button is hidden on the first page and the next button on the
                    // last, below.
                    PreviousPageButton.Visibility = Visibility.Hidden;
                }
                else
                {
                    PreviousPageButton.Visibility = Visibility.Visible;
                }

                if (pageIndex >= pageCount - 1)
                {
                    NextPageButton.Visibility = Visibility.Hidden;
                }
                else
                {
                    NextPageButton.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// サムネイル読み込みの進捗状況に変更を加えます。
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void ThumbnailLoader_LoadThumbnailProgressChanged(object sender, LoadThumbnailProgressChangedEventArgs e)
        {
            MemoThumbnailData thumbnailData;
            // Results are matched by path; a path removed from the cache since loading began, for
            // example by DeleteMemo, is ignored. Memo buttons display Thumbnail through the
            // template's binding.
            if (m_pathThumbnailDataDictionary.TryGetValue(e.Path, out thumbnailData))
            {
                thumbnailData.Thumbnail = e.Thumbnail;
            }
        }

        /// <summary>
        /// 非同期のイメージロード操作が完了したか、キャンセルされたことを知らせます。
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void ThumbnailLoader_LoadThumbnailCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // Only a close postponed by OnClosing acts here; the second Close runs OnClosing again
            // and can then save.
            if (m_closing)
            {
                Close();
            }
        }
        #endregion

        #region ボタン間移動

        /// <summary>
        /// マウス左ボタンが押されたときに発生する処理を行います。
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void MemoButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button senderButton = sender as Button;
            if ((senderButton == null) || senderButton.Template == null)
            {
                return;
            }

            //削除ボタンを押した場合はドラッグしない
            Button deleteButton = senderButton.Template.FindName("DeleteMemoButton", senderButton) as Button;
            // A press on the memo's delete button does not arm a drag, so the delete click goes
            // through normally.
            if (deleteButton == null || deleteButton.IsMouseOver)
            {
                return;
            }

            // Only arms the drag and records the press point relative to the button; the drag
            // itself starts in MemoButton_PreviewMouseMove once the pointer has moved far enough.
            m_memoButtonDragStarting = true;
            m_dragStartPoint = e.GetPosition(senderButton);
        }

        /// <summary>
        /// ボタン移動中の処理を行います。
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void MemoButton_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (m_memoButtonDragStarting)
            {
                Button senderButton = sender as Button;
                Point mousePoint = e.GetPosition(senderButton);
                // The system drag thresholds are compared per axis, so a small wobble during a tap
                // still counts as a click.
                if (Math.Abs(m_dragStartPoint.X - mousePoint.X) >= SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(m_dragStartPoint.Y - mousePoint.Y) >= SystemParameters.MinimumVerticalDragDistance)
                {
                    MemoThumbnailData data = senderButton.DataContext as MemoThumbnailData;
                    if (data != null && data.MemoData != null)
                    {
                        DataObject dataObject = new DataObject();
                        // The memo object itself is stored under its type;
                        // MemoButtonLayoutGrid_Drop finds it in Items with IndexOf, and
                        // CheckDragData and CheckDragDataForPageControl use the same type key to
                        // recognize an internal drag.
                        dataObject.SetData(typeof(MemoData), data.MemoData);

                        // The flag is cleared and the button's mouse capture released before
                        // DoDragDrop, which does not return until the drag ends.
                        m_memoButtonDragStarting = false;
                        Mouse.Capture(null);

                        try
                        {
                            if (m_dragingDataImageAdorner != null)
                            {
                                m_dragingDataImageAdorner.Image = data.Thumbnail;
                                m_dragingDataImageAdorner.Visibility = Visibility.Visible;
                            }
                            DragDrop.DoDragDrop(senderButton, dataObject, DragDropEffects.Move | DragDropEffects.Scroll);
                            // After the drag, dropped or not, the insertion bar, the hovered page
                            // button, the page timer and the preview are all reset, so nothing
                            // from the drag stays visible or armed whichever handler ran last.
                            InsertionBar.Visibility = Visibility.Hidden;
                            m_dragOverPageControlButton = null;
                            if (m_pageChangeTimer.IsEnabled)
                            {
                                m_pageChangeTimer.Stop();
                            }
                            if (m_dragingDataImageAdorner != null)
                            {
                                m_dragingDataImageAdorner.Visibility = Visibility.Hidden;
                            }
                        }
                        catch (COMException ex)
                        {
                            // COM failures from the OLE drag are logged as warnings and the drag
                            // is abandoned.
                            ApplicationTraceSource.TraceEvent(TraceEventType.Warning, 0, ex.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// マウス左ボタンが離されたときに発生する処理を行う
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void MemoButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_memoButtonDragStarting)
            {
                // A release without a drag disarms it, so a later move with no button pressed
                // cannot start one.
                m_memoButtonDragStarting = false;
            }
        }

        /// <summary>
        /// メモ一覧上に、ドラッグされているデータが入ってきたときに発生する処理を行う
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void MemoButtonLayoutGrid_DragEnter(object sender, DragEventArgs e)
        {
            // DragEnter and DragOver run the same full check; marking them handled keeps
            // RootGrid_DragEnter and RootGrid_DragOver from resetting the effect to None.
            CheckDragData(e);
            e.Handled = true;
        }

        /// <summary>
        /// メモ一覧上で、ドラッグされているデータが移動しているときに発生する処理を行う
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void MemoButtonLayoutGrid_DragOver(object sender, DragEventArgs e)
        {
            CheckDragData(e);
            e.Handled = true;
        }

        /// <summary>
        /// ドラッグされているデータの内容をチェックを行う
        /// </summary>
        /// <param name="e">イベント引数。</param>
        private void CheckDragData(DragEventArgs e)
        {
            // None is the default, so data that is neither a memo nor a single image file is
            // refused.
            e.Effects = DragDropEffects.None;

            if (e.Data.GetDataPresent(typeof(MemoData)))
            {
                e.Effects = DragDropEffects.Move;
                // The position comes back in cell units: the integer part is the cell, the
                // fraction the place within it.
                Point position = GetMemoButtonLayoutGridPosition(e);

                // The column is rounded to the nearest cell boundary and the bar goes on that
                // column's left edge, so x = 1.4 marks before column 1 and x = 1.6 before column
                // 2. A rounded 4 (x ≥ 3.5) becomes column 3 with the bar on its right edge.
                int column = (int)Math.Round(position.X, MidpointRounding.AwayFromZero);
                if (column >= MemoButtonLayoutGrid.ColumnDefinitions.Count)
                {
                    column = MemoButtonLayoutGrid.ColumnDefinitions.Count - 1;
                    InsertionBar.HorizontalAlignment = HorizontalAlignment.Right;
                }
                else
                {
                    InsertionBar.HorizontalAlignment = HorizontalAlignment.Left;
                }
                if (column < 0)
                {
                    column = 0;
                }

                // The row is the cell the pointer is in, truncated and limited to the grid's rows.
                int row = Math.Min((int)position.Y, MemoButtonLayoutGrid.RowDefinitions.Count - 1);
                if (row < 0)
                {
                    row = 0;
                }

                //空白部分の場合は、左・上方向で最も近いメモを探し、その右側を挿入位置とする。
                if (m_memoButtons[column + row * MemoButtonLayoutGrid.ColumnDefinitions.Count].DataContext == null)
                {
                    // Over an empty slot the search walks left along the row, then continues from
                    // the rightmost column of each earlier row, stopping at the first filled slot
                    // and putting the bar on its right edge. On a last page holding 5 memos,
                    // hovering slot 6 finds slot 4, so the drop goes right after the fifth memo.
                    bool found = false;
                    while (!found && row >= 0)
                    {
                        while (column >= 0)
                        {
                            if (m_memoButtons[column + row * MemoButtonLayoutGrid.ColumnDefinitions.Count].DataContext != null)
                            {
                                InsertionBar.HorizontalAlignment = HorizontalAlignment.Right;
                                found = true;
                                break;
                            }
                            column--;
                        }
                        if (!found)
                        {
                            column = MemoButtonLayoutGrid.ColumnDefinitions.Count - 1;
                            row--;
                        }
                    }

                    //見つからなければ禁止
                    if (row < 0)
                    {
                        // Since UpdatePage fills slots from slot 0 without gaps, the search only
                        // runs out when the page shows no memo, and the drop is refused.
                        e.Effects = DragDropEffects.None;
                        InsertionBar.Visibility = Visibility.Hidden;
                        return;
                    }
                }

                Grid.SetColumn(InsertionBar, column);
                Grid.SetRow(InsertionBar, row);
                InsertionBar.Visibility = Visibility.Visible;
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // A file drop is offered as Copy only for exactly one file that
                // MiscellaneousHelper.IsImageFile accepts; anything else keeps None. No insertion
                // bar is shown because the drop position does not matter for a new memo.
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files != null && files.Length == 1 &&
                    MiscellaneousHelper.IsImageFile(files[0]))
                {
                    e.Effects = DragDropEffects.Copy;
                }
                InsertionBar.Visibility = Visibility.Hidden;
            }
            else
            {
                InsertionBar.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// メニュー一覧グリッド上のマウス位置をグリッド全体に対するパーセントで計算を行う
        /// </summary>
        /// <param name="e">イベント引数。</param>
        /// <returns>メニュー一覧グリッド上のマウス位置</returns>
        private Point GetMemoButtonLayoutGridPosition(DragEventArgs e)
        {
            // Converts the pointer into cell units: with an ActualWidth of 1000 over 4 columns
            // each column is 250 wide, so x = 375 becomes 1.5, the middle of column 1.
            Point position = e.GetPosition(MemoButtonLayoutGrid);
            double columnWidth = MemoButtonLayoutGrid.ActualWidth / MemoButtonLayoutGrid.ColumnDefinitions.Count;
            double rowHeight = MemoButtonLayoutGrid.ActualHeight / MemoButtonLayoutGrid.RowDefinitions.Count;
            return new Point(position.X / columnWidth, position.Y / rowHeight);
        }

        /// <summary>
        /// メモ一覧上でドロップされたときに発生する処理を行う
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void MemoButtonLayoutGrid_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(MemoData)))
            {
                //移動対象データ取得
                MemoData data = e.Data.GetData(typeof(MemoData)) as MemoData;

                //挿入線位置取得
                int column = Grid.GetColumn(InsertionBar);
                // The target is read back from where CheckDragData last placed the insertion bar,
                // not from the drop point itself.
                int row = Grid.GetRow(InsertionBar);
                // A right-aligned bar means after that slot; stepping past column 3 wraps to
                // column 0 of the next row, so the bar right of slot 3 means slot 4.
                if (InsertionBar.HorizontalAlignment == HorizontalAlignment.Right)
                {
                    //右付の場合はインデックスを＋１
                    column++;
                    if (column >= MemoButtonLayoutGrid.ColumnDefinitions.Count)
                    {
                        column = 0;
                        row++;
                    }
                }

                //移動先位置と移動対象データ位置の取得
                int dataIndex = m_currentPageIndex * m_memoItemCountInPage + column + row * MemoButtonLayoutGrid.ColumnDefinitions.Count;
                // dataIndex is the position in Items before which the memo goes: page 1, row 0,
                // column 2 gives 1 × 8 + 2 = 10. targetIndex is the dragged memo's current
                // position.
                int targetIndex = MemoDataManager.Instance.Items.IndexOf(data);

                //移動対象データが移動先以降にある場合は、挿入によるずれを考慮して+1する。
                if (targetIndex >= 0 && targetIndex >= dataIndex)
                {
                    // When the memo sits at or after the insertion point, the Insert below shifts
                    // it one place, so its index is raised to where it will then be removed from.
                    targetIndex++;
                }

                //実際に移動位置を変更する場合は、変更処理を実施。
                if (Math.Abs(targetIndex - dataIndex) > 1)
                {
                    // A difference of 0 or 1 means dropping just before or just after the memo
                    // itself, which changes nothing. Moving Items[2] before index 5: Insert(5)
                    // then RemoveAt(2) leaves it at index 4. Moving Items[6] before index 2:
                    // targetIndex becomes 7, then Insert(2) and RemoveAt(7).
                    MemoDataManager.Instance.Items.Insert(dataIndex, data);
                    if (targetIndex >= 0)
                    {
                        MemoDataManager.Instance.Items.RemoveAt(targetIndex);
                    }
                    // The flag records that the list no longer follows creation order and shows
                    // the reset button; UpdatePage keeps the current page.
                    MemoDataManager.Instance.IsOrderChanged = true;
                    ResetOrderButton.Visibility = Visibility.Visible;
                    UpdatePage(MemoDataManager.Instance.Items, m_currentPageIndex);
                }
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files != null && files.Length == 1)
                {
                    // The new memo is opened through the dispatcher rather than inside this
                    // handler, so the Drop handler returns and the drag operation ends before the
                    // modal editor opens.
                    if (MiscellaneousHelper.IsImageFile(files[0]))
                    {
                        //ファイルの場合は、新規メモ作成扱い
                        Dispatcher.BeginInvoke(
                            new Action<string>(
                                (filePath) =>
                                {
                                    // The dropped image becomes the base of a new memo in stylus
                                    // mode, going through the same accept-then-insert path as the
                                    // new-memo buttons.
                                    EditNewMemo(EditMode.StylusMode, filePath);
                                }
                            ),
                            DispatcherPriority.Normal,
                            files[0]
                        );
                    }
                }
            }
        }
        /// <summary>
        /// メモ一覧上を、ドラッグされているデータが出ていったときに発生する処理を行う
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void MemoButtonLayoutGrid_DragLeave(object sender, DragEventArgs e)
        {
            // Only the bar is hidden; the effect for the next area is set by that area's own
            // handlers.
            InsertionBar.Visibility = Visibility.Hidden;
            e.Handled = true;
        }

        /// <summary>
        /// メイングリッド上にドラッグされているデータが入ってきたときに発生する処理を行う
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void RootGrid_DragEnter(object sender, DragEventArgs e)
        {
            // RootGrid refuses drops wherever no child area has already set an effect and marked
            // the event handled; these handlers only see events the child areas left unhandled.
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// メイングリッド上を、ドラッグされているデータが移動しているときに発生する処理を行う
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void RootGrid_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// ページ制御上に、ドラッグされているデータが入ってきたときに発生する処理を行う
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void PageControlPanel_DragEnter(object sender, DragEventArgs e)
        {
            // Starting the timer only when idle means repeated DragOver events do not restart it,
            // so the page turns 800 ms after hovering begins. Once a tick stops it, the next
            // DragOver starts it again, so holding over Next keeps turning pages every 800 ms.
            CheckDragDataForPageControl(e);
            if (e.Effects == DragDropEffects.Scroll)
            {
                if (!m_pageChangeTimer.IsEnabled)
                {
                    m_pageChangeTimer.Start();
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// ページ制御上を、ドラッグされているデータが移動しているときに発生する
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void PageControlPanel_DragOver(object sender, DragEventArgs e)
        {
            CheckDragDataForPageControl(e);
            if (e.Effects == DragDropEffects.Scroll)
            {
                if (!m_pageChangeTimer.IsEnabled)
                {
                    m_pageChangeTimer.Start();
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// ドラッグされているデータの内容をページ制御に対しチェックを行う
        /// </summary>
        /// <param name="e">イベント引数。</param>
        private void CheckDragDataForPageControl(DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            if (e.Data.GetDataPresent(typeof(MemoData)))
            {
                // e.Source is the element under the pointer. The checked radio button (IsChecked
                // true or null) is the page already shown, so it gives no effect; any other
                // button, including Previous and Next, gives Scroll.
                if (e.Source is RadioButton)
                {
                    if (((RadioButton)e.Source).IsChecked != false)
                    {
                        return;
                    }
                }
                // Over the panel's own background the cast yields null: the effect is still
                // Scroll, but PageChangeTimer_Tick does nothing without a button.
                m_dragOverPageControlButton = e.Source as ButtonBase;
                e.Effects = DragDropEffects.Scroll;
            }
        }

        /// <summary>
        /// ページ制御上でドロップされたときに発生する処理を行う
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void PageControlPanel_Drop(object sender, DragEventArgs e)
        {
            // A drop on the page controls moves nothing; it only ends page-turn hovering, as
            // leaving does. The memo order changes only in MemoButtonLayoutGrid_Drop.
            PageControlPanel_DragLeave(sender, e);
        }
        /// <summary>
        /// ページ制御上を、ドラッグされているデータが出ていったときに発生する処理を行う
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void PageControlPanel_DragLeave(object sender, DragEventArgs e)
        {
            // Clearing the hovered button and stopping the timer keeps a tick already due from
            // turning the page after the pointer has left.
            m_dragOverPageControlButton = null;
            if (m_pageChangeTimer.IsEnabled)
            {
                m_pageChangeTimer.Stop();
            }
            e.Handled = true;
        }

        /// <summary>
        /// ドラッグオペレーションが開始したときに発生する処理を行う
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void MemoButtonLayoutGrid_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // GiveFeedback is raised on the drag source, a memo button, and bubbles here. While a
            // page control is hovered the cursor shows the direction of the coming turn: Previous
            // or a lower page number gives ScrollW, anything else ScrollE; other effects keep the
            // default drag cursors.
            if (e.Effects == DragDropEffects.Scroll && m_dragOverPageControlButton != null)
            {
                Cursor cursor = Cursors.Arrow;
                if (m_dragOverPageControlButton == PreviousPageButton)
                {
                    cursor = Cursors.ScrollW;
                }
                else if (m_dragOverPageControlButton == NextPageButton)
                {
                    cursor = Cursors.ScrollE;
                }
                else
                {
                    // Page buttons carry their 1-based number as a boxed int set by UpdatePage,
                    // hence the cast and the subtraction of 1.
                    int pageNumber = (int)m_dragOverPageControlButton.Content - 1;
                    if (pageNumber < m_currentPageIndex)
                    {
                        cursor = Cursors.ScrollW;
                    }
                    else
                    {
                        cursor = Cursors.ScrollE;
                    }
                }

                Mouse.SetCursor(cursor);
                e.UseDefaultCursors = false;
            }
            else
            {
                e.UseDefaultCursors = true;
            }
            e.Handled = true;
        }

        /// <summary>
        /// ドラッグ中にページ移動を行うときに発生する処理を行う
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void PageChangeTimer_Tick(object sender, EventArgs e)
        {
            if (m_dragOverPageControlButton != null)
            {
                // The timer is stopped first, so each hover wait turns at most one page; the
                // drag-over handlers restart it. UpdatePage clamps the target, so Previous on the
                // first page stays put.
                m_pageChangeTimer.Stop();
                if (m_dragOverPageControlButton == PreviousPageButton)
                {
                    UpdatePage(m_currentMemoDataList, m_currentPageIndex - 1);
                }
                else if (m_dragOverPageControlButton == NextPageButton)
                {
                    UpdatePage(m_currentMemoDataList, m_currentPageIndex + 1);
                }
                else
                {
                    int pageNumber = (int)m_dragOverPageControlButton.Content - 1;
                    UpdatePage(m_currentMemoDataList, pageNumber);
                }
            }
        }
        #endregion

        #region ページ制御
        /// <summary>
        /// ページボタンの設定が有効になったときに発生する処理を行う
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void PageNumberRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton senderButton = sender as RadioButton;
            // Content is null on buttons UpdatePage has not labelled yet. The handler also fires
            // when UpdatePage itself checks a button, and then receives the page already shown.
            if (senderButton.Content != null)
            {
                int pageIndex = (int)senderButton.Content - 1;
                UpdatePage(m_currentMemoDataList, pageIndex);
            }
        }

        /// <summary>
        /// 前ページへボタンクリック時の処理を行う
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void PreviousPageButton_Click(object sender, RoutedEventArgs e)
        {
            // No bounds check is needed here or in NextPageButton_Click, because UpdatePage clamps
            // the index to the existing pages.
            UpdatePage(m_currentMemoDataList, m_currentPageIndex - 1);
        }

        /// <summary>
        /// 次ページへボタンクリック時の処理を行う
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void NextPageButton_Click(object sender, RoutedEventArgs e)
        {
            UpdatePage(m_currentMemoDataList, m_currentPageIndex + 1);
        }
        #endregion

        #region 一覧順序リセット

        /// <summary>
        /// リセットボタンクリック時の処理を行う
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void ResetOrderButton_Click(object sender, RoutedEventArgs e)
        {
            // Resets to newest-first by CreationTime, the same place EditNewMemo gives new memos,
            // after a Yes on the confirmation.
            if (MessageBox.Show(this, StringResourceManager.Instance.ApplicationResources.ResetOrderConfirmationMessage, StringResourceManager.Instance.ApplicationResources.ResetOrderConfirmationMessageCaption, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // 作成日時の新しい順にソート
                var list = new List<MemoData>(from memoData in MemoDataManager.Instance.Items orderby memoData.CreationTime descending select memoData);
                // The sorted copy must exist before Clear, since the LINQ query reads Items lazily
                // and clearing first would leave nothing to sort. OrderByDescending is stable, so
                // memos with equal creation times keep their relative order.
                MemoDataManager.Instance.Items.Clear();
                MemoDataManager.Instance.Items.AddRange(list);
                // The order flag is cleared, the reset button hidden and the list shown from page
                // 0, where the newest memo now stands first.
                MemoDataManager.Instance.IsOrderChanged = false;

                //順序を戻し、一覧再描画
                ResetOrderButton.Visibility = Visibility.Hidden;
                UpdatePage(MemoDataManager.Instance.Items, 0);

                e.Handled = true;
            }
        }

        #endregion

        /// <summary>
        /// MainWindowが左右フリックされたときの処理
        /// </summary>
        /// <param name="direction">フリックの方向</param>
        protected override void MainWindowFlick(FLICK_DIRECTION direction)
        {
            // A left flick goes to the next page and a right flick to the previous, bounded by the
            // same ceiling-division page count as UpdatePage; with 17 memos (3 pages), a left
            // flick on page index 2 changes nothing.
            int page = m_currentPageIndex;
            if (direction == FLICK_DIRECTION.LEFT)
            {
                if (page < ((m_currentMemoDataList.Count + m_memoItemCountInPage - 1) / m_memoItemCountInPage) - 1)
                {
                    page++;
                }
            }
            else if (direction == FLICK_DIRECTION.RIGHT)
            {
                if (page > 0)
                {
                    page--;
                }
            }

            // UpdatePage runs only when the page really changes, so a flick at either end does not
            // cancel and restart thumbnail loading; the base gesture handling runs in every case.
            if (page != m_currentPageIndex)
            {
                UpdatePage(m_currentMemoDataList, page);
            }

            // 上位クラスのジェスチャー制御も実行する
            base.MainWindowFlick(direction);
        }
    }
}
