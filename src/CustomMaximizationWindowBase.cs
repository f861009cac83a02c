/*
 * Provides a window base that turns WPF state changes and the native tablet flick message into
 * virtual hooks for derived windows, and keeps the system menu's Minimize item in step with a
 * flag. The flick enum uses the native direction values, so a field decoded from the message can
 * be cast straight to it. The system menu and the message hook exist only after
 * OnSourceInitialized has run with a window handle. Until then, setting CanMinimize just stores
 * the flag, and OnSourceInitialized applies the stored value later.
 */
namespace Com.Pelvitia.PC.TouchMemo
{
    using System;
    using System.Windows;
    using System.Windows.Interop;

    /// <summary>
    /// フリックの方向です。値は Windows の FLICKDIRECTION と同じです。
    /// </summary>
    public enum FLICK_DIRECTION
    {
        RIGHT = 0,
        LEFT = 4
    };

    /// <summary>
    /// 最大化と元に戻す処理、最小化の可否、左右フリックを派生クラスに通知するウィンドウの基底クラスです。
    /// </summary>
    public class CustomMaximizationWindowBase : Window
    {
        /// <summary>
        /// フリックされたときのウィンドウメッセージ。
        /// </summary>
        private const int WM_TABLET_FLICK = 0x02CB;

        /// <summary>
        /// 最小化できるか。
        /// </summary>
        private bool m_canMinimize = true;

        /// <summary>
        /// ウィンドウのシステムメニュー。ハンドルの作成後に生成します。
        /// </summary>
        private SystemMenu m_systemMenu;

        /// <summary>
        /// 最小化できるかどうかを取得または設定する。
        /// <c>false</c> の場合、システムメニューの「最小化」を無効にします。
        /// </summary>
        public bool CanMinimize
        {
            get
            {
                return m_canMinimize;
            }

            set
            {
                m_canMinimize = value;
                UpdateMinimizeMenuItem();
            }
        }

        /// <summary>
        /// ウィンドウのハンドルが作成されたときに、システムメニューとフリックの受信を設定します。
        /// </summary>
        /// <param name="e">イベント引数。</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The HWND is first available in OnSourceInitialized, which is why the menu and the
            // hook are set up here rather than in the constructor.
            IntPtr handle = new WindowInteropHelper(this).Handle;
            m_systemMenu = new SystemMenu(handle);
            // Applies a CanMinimize value that was set before the handle existed.
            UpdateMinimizeMenuItem();

            // The hook receives every message sent to the window. WndProc leaves handled false for
            // everything except left and right flicks.
            HwndSource.FromHwnd(handle).AddHook(WndProc);
        }

        /// <summary>
        /// ウィンドウの状態が変わったときに、最大化または元に戻す処理を呼び出します。
        /// </summary>
        /// <param name="e">イベント引数。</param>
        protected override void OnStateChanged(EventArgs e)
        {
            // The Minimized state calls neither hook. A window that goes from maximized to
            // minimized and back gets OnMaximized again, with no OnNormalized in between.
            if (WindowState == WindowState.Maximized)
            {
                OnMaximized();
            }
            else if (WindowState == WindowState.Normal)
            {
                OnNormalized();
            }

            base.OnStateChanged(e);
        }

        /// <summary>
        /// 最大化されたときの処理。派生クラスで実装します。
        /// </summary>
        protected virtual void OnMaximized()
        {
        }

        /// <summary>
        /// 通常に戻されたときの処理。派生クラスで実装します。
        /// </summary>
        protected virtual void OnNormalized()
        {
        }

        /// <summary>
        /// ウィンドウが左右フリックされたときの処理。派生クラスで実装します。
        /// </summary>
        /// <param name="direction">フリックの方向</param>
        protected virtual void MainWindowFlick(FLICK_DIRECTION direction)
        {
        }

        /// <summary>
        /// システムメニューの「最小化」を<see cref="CanMinimize"/>に合わせます。
        /// </summary>
        private void UpdateMinimizeMenuItem()
        {
            // m_systemMenu is null until OnSourceInitialized, so a CanMinimize set from XAML or
            // the constructor is only stored at that point.
            if (m_systemMenu != null)
            {
                m_systemMenu.EnableMenuItem(SystemMenu.SystemMenuCommand.SC_MINIMIZE, m_canMinimize);
            }
        }

        /// <summary>
        /// フリックのメッセージを<see cref="MainWindowFlick"/>の呼び出しに変えます。
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_TABLET_FLICK)
            {
                // wParam (FLICK_DATA) のビット5から7がフリックの方向。lParam はフリックした画面上の点
                var direction = (FLICK_DIRECTION)((wParam.ToInt64() >> 5) & 0x7);
                if (direction == FLICK_DIRECTION.LEFT || direction == FLICK_DIRECTION.RIGHT)
                {
                    // The override runs on the UI thread inside the message hook, so derived
                    // windows can touch WPF elements directly.
                    MainWindowFlick(direction);

                    // フリックを処理済みとし、既定の動作を行わせない
                    handled = true;
                    return new IntPtr(1);
                }
            }

            // Returning zero with handled still false lets WPF and the default window procedure
            // process the message normally.
            return IntPtr.Zero;
        }
    }
}
