namespace Com.Pelvitia.PC.TouchMemo.Properties {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Com.Pelvitia.PC.TouchMemo.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべてのリソース検索に対し現在のスレッドの CurrentUICulture
        ///   プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   TouchMemoApp_B58776A1-8926-3b7f-A8F0-15859A0B6167 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string ApplicationMutexName {
            get {
                return ResourceManager.GetString("ApplicationMutexName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ({0}) に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string ExistingFileSuffixFormat {
            get {
                return ResourceManager.GetString("ExistingFileSuffixFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ja-JPUser4 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string JapaneseCultureName {
            get {
                return ResourceManager.GetString("JapaneseCultureName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   TouchMemoSheet.xml に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string MemoDataFileName {
            get {
                return ResourceManager.GetString("MemoDataFileName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   .jpg に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string MemoImageFileExtension {
            get {
                return ResourceManager.GetString("MemoImageFileExtension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Picture_{0:yyyyMMdd-HHmmss}-{1:X} に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string MemoImageFileNameFormat {
            get {
                return ResourceManager.GetString("MemoImageFileNameFormat", resourceCulture);
            }
        }
    }
}
