using System.Windows;
using System.Windows.Controls;

namespace Com.Pelvitia.PC.TouchMemo
{
    internal class MainWindowStringResources
    {
        public MainWindowStringResources()
        {
        }

        /// <summary>
        /// メインウィンドウのタイトルを取得または設定する。
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 閉じるボタンのテキストを取得または設定する。
        /// </summary>
        public string CloseButtonText { get; set; }

        /// <summary>
        /// 最大化ボタンのテキストを取得または設定する。
        /// </summary>
        public string MaximizeButtonText { get; set; }

        /// <summary>
        /// 元に戻すボタンのテキストを取得または設定する。
        /// </summary>
        public string RestoreButtonText { get; set; }

        /// <summary>
        /// 新規作成のラベルのテキストを取得または設定する。
        /// </summary>
        public string CreateNewMemoLabelText { get; set; }

        /// <summary>
        /// 新規ペン付箋作成ボタンのテキストを取得または設定する。
        /// </summary>
        public string NewStylusMemoButtonText { get; set; }

        /// <summary>
        /// 新規テキスト付箋作成ボタンのテキストを取得または設定する。
        /// </summary>
        public string NewTextMemoButtonText { get; set; }

        /// <summary>
        /// 順番リセットボタンのテキストを取得または設定する。
        /// </summary>
        public string ResetOrderButtonText { get; set; }
    }
}
