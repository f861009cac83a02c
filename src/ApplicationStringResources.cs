/*
 * Holds the application-wide message texts as plain settable string properties: the data folder
 * name, plus a caption and message pair for each confirmation, error and notice dialog.
 * StringResourceManager.LoadIniFileResource creates one instance and fills every property from the
 * ApplicationResources section of the chosen ini file. By the time a value is stored here, each
 * literal backslash-n in the file text has already been turned into a line break.
 */
using System.Windows;
using System.Windows.Controls;

namespace Com.Pelvitia.PC.TouchMemo
{
    /// <summary>
    /// The class holds only auto-properties with no validation, so a property keeps whatever string
    /// was assigned to it.
    /// </summary>
    internal class ApplicationStringResources
    {
        /// <summary>
        /// The constructor sets nothing, so every property is null until StringResourceManager
        /// assigns it; code reading these values depends on that loading having run first.
        /// </summary>
        public ApplicationStringResources()
        {
        }

        /// <summary>
        /// データ格納フォルダ名を取得または設定する。
        /// </summary>
        public string DataFolderName { get; set; }

        /// <summary>
        /// メモ削除時確認ダイアログのキャプションを取得または設定する。
        /// </summary>
        public string DeleteMemoConfirmationMessageCaption { get; set; }

        /// <summary>
        /// メモ削除時確認ダイアログのメッセージを取得または設定する。
        /// </summary>
        public string DeleteMemoConfirmationMessage { get; set; }

        /// <summary>
        /// メモ保存時エラーメッセージダイアログのキャプションを取得または設定する。
        /// </summary>
        public string SaveMemoErrorMessageCaption { get; set; }

        /// <summary>
        /// メモ保存時エラーメッセージダイアログのメッセージを取得または設定する。
        /// </summary>
        public string SaveMemoErrorMessage { get; set; }

        /// <summary>
        /// 編集取消時確認ダイアログのキャプションを取得または設定する。
        /// </summary>
        public string ResetEditConfirmationMessageCaption { get; set; }

        /// <summary>
        /// 編集取消時確認ダイアログのメッセージを取得または設定する。
        /// </summary>
        public string ResetEditConfirmationMessage { get; set; }

        /// <summary>
        /// 順番リセット時確認ダイアログのキャプションを取得または設定する。
        /// </summary>
        public string ResetOrderConfirmationMessageCaption { get; set; }

        /// <summary>
        /// 順番リセット時確認ダイアログのメッセージを取得または設定する。
        /// </summary>
        public string ResetOrderConfirmationMessage { get; set; }

        /// <summary>
        /// 画像ファイルリネーム失敗時メッセージダイアログのキャプションを取得または設定する。
        /// </summary>
        public string CannotUseImageFileMessageCaption { get; set; }

        /// <summary>
        /// 画像ファイルリネーム失敗時メッセージダイアログのメッセージを取得または設定する。
        /// </summary>
        public string CannotUseImageFileMessage { get; set; }

        /// <summary>
        /// 解像度変更時メッセージダイアログのキャプションを取得または設定する。
        /// </summary>
        public string ExitOnResolutionChangedMessageCaption { get; set; }

        /// <summary>
        /// 解像度変更時メッセージダイアログのメッセージを取得または設定する。
        /// </summary>
        public string ExitOnResolutionChangedMessage { get; set; }

        /// <summary>
        /// 解像度変更時メッセージダイアログのキャプションを取得または設定する。
        /// </summary>
        public string SaveExitOnResolutionChangedMessageCaption { get; set; }

        /// <summary>
        /// 解像度変更時メッセージダイアログのメッセージを取得または設定する。
        /// </summary>
        public string SaveExitOnResolutionChangedMessage { get; set; }

        /// <summary>
        /// 未処理の例外発生時メッセージダイアログのキャプションを取得または設定する。
        /// </summary>
        public string UnhandledExceptionMessageCaption { get; set; }

        /// <summary>
        /// 未処理の例外発生時メッセージダイアログのメッセージを取得または設定する。
        /// </summary>
        public string UnhandledExceptionMessage { get; set; }
    }
}
