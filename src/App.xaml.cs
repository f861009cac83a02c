/*
 * Allows only one running instance by way of a named mutex and opens the main window only when
 * this process created that mutex. An unhandled exception on the UI dispatcher is logged, shown to
 * the user and turned into an orderly shutdown that flags memo data as not to be saved.
 */
namespace Com.Pelvitia.PC.TouchMemo
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 多重起動を防ぐためのミューテックス。アプリケーションの終了まで保持します。
        /// </summary>
        private Mutex m_mutex;

        /// <summary>
        /// メモデータを保存せずに終了するかどうかを取得する。
        /// </summary>
        public bool ForceShuttingDown { get; private set; }

        /// <summary>
        /// アプリケーションの開始時に、同じユーザーで既に起動していれば終了し、そうでなければメインウィンドウを開きます。
        /// </summary>
        /// <param name="e">イベント引数。</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            bool createdNew;
            // With initiallyOwned true, createdNew is false when another process already created a
            // mutex of this name.
            m_mutex = new Mutex(true, global::Com.Pelvitia.PC.TouchMemo.Properties.Resources.ApplicationMutexName, out createdNew);
            if (!createdNew)
            {
                // メインウィンドウを開かずに終了する
                Shutdown();
                return;
            }

            // StartupUri is assigned here, not in markup, so a second instance shuts down without
            // ever creating MainWindow.
            StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
            base.OnStartup(e);
        }

        /// <summary>
        /// 未処理の例外が発生したときに、メッセージを表示し、メモデータを保存せずに終了します。
        /// </summary>
        /// <param name="sender">イベント送信元。</param>
        /// <param name="e">イベント引数。</param>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // The full exception text, including the stack trace, goes to the trace at Critical
            // level before the message box blocks.
            ApplicationTraceSource.TraceEvent(TraceEventType.Critical, 0, e.Exception.ToString());
            MessageBox.Show(StringResourceManager.Instance.ApplicationResources.UnhandledExceptionMessage, StringResourceManager.Instance.ApplicationResources.UnhandledExceptionMessageCaption);

            // 壊れているかもしれないメモデータを保存しない
            ForceShuttingDown = true;
            // Marking the exception handled keeps the dispatcher from rethrowing it and ending the
            // process abruptly. ForceShuttingDown is already set before Shutdown is called, so
            // code that runs during shutdown can read it.
            e.Handled = true;
            Shutdown();
        }
    }
}
