/*
 * Relays the system DisplaySettingsChanged notification through one shared instance, so listeners
 * subscribe to an ordinary instance event instead of the static SystemEvents one. The first read
 * of Instance creates the object and hooks the static event. Each system notification is then
 * raised again with the wrapper as sender and empty arguments. Disposing or finalizing removes
 * that hook.
 */
namespace Com.Pelvitia.PC.TouchMemo
{
    using System;
    using Microsoft.Win32;

    /// <summary>
    /// SystemEventsクラスのラッパー
    /// </summary>
    public class SystemEventsWrapper : IDisposable
    {
        #region private field.
        /// <summary>シングルトン</summary>
        private static SystemEventsWrapper s_instance;
        #endregion

        #region constructor, destructor
        /// <summary>
        /// private instance.
        /// </summary>
        private SystemEventsWrapper()
        {
            // The subscription is made once, when the single instance is created.
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }
        #endregion

        #region public method
        /// <summary>
        /// 使用中のリソースをすべて解放します。
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="SystemEventsWrapper"/> class.
        /// </summary>
        ~SystemEventsWrapper()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected virtual void Dispose(bool disposing)
        {
            // Removes the handler whether this is reached from Dispose or from the finalizer; the
            // disposing flag does not change what happens.
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }
        #endregion

        #region public property
        /// <summary>
        /// singleton
        /// </summary>
        public static SystemEventsWrapper Instance
        {
            get
            {
                // The instance is created on first access; later reads return the same object.
                if (s_instance == null)
                {
                    s_instance = new SystemEventsWrapper();
                }

                return s_instance;
            }
        }
        #endregion

        #region public event
        /// <summary>DisplaySettingsChanged</summary>
        public event EventHandler DisplaySettingsChanged;
        #endregion

        #region protected method
        /// <summary>
        /// <see cref="DisplaySettingsChanged"/>イベントを発生させます。
        /// </summary>
        /// <param name="e">メソッドに渡すイベント データ。</param> 
        protected virtual void OnDisplaySettingsChanged(EventArgs e)
        {
            EventHandler handler = DisplaySettingsChanged;

            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region private method
        /// <summary>
        /// Handles the DisplaySettingsChanged event of the SystemEvents control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // The system arguments are not passed on; listeners always get EventArgs.Empty with
            // the wrapper as sender.
            OnDisplaySettingsChanged(EventArgs.Empty);
        }
        #endregion
    }
}
