/*
 * Exposes a single user-scoped setting, the ink pen width, through one shared instance. Values are
 * read and written by name through the ApplicationSettingsBase indexer and fall back to 3 when
 * nothing has been saved.
 */
namespace Com.Pelvitia.PC.TouchMemo.Properties {
    /// <summary>
    ///   ユーザーごとのアプリケーション設定です。
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized returns a wrapper whose property access is synchronized across threads, and
        /// every caller of Default gets this same wrapper.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        ///   既定の設定のインスタンスを取得します。
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        ///   手書きのペンの太さを取得または設定します。
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public double StylusPenWidth {
            get {
                return ((double)(this["StylusPenWidth"]));
            }
            set {
                this["StylusPenWidth"] = value;
            }
        }
    }
}
