namespace Com.Pelvitia.PC.TouchMemo
{
    using System;

    /// <summary>
    /// メモ1件分のデータです。
    /// <see cref="MemoDataManager"/>がBinaryFormatterで一覧を保存するため、シリアル化可能です。
    /// </summary>
    [Serializable]
    public class MemoData
    {
        /// <summary>
        /// メモの作成日時を取得または設定する。
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// メモのアラーム日付を取得または設定する。
        /// </summary>
        public DateTime AlertDate { get; set; }

        /// <summary>
        /// アラームが有効かどうかを取得または設定する。
        /// </summary>
        public bool IsAlertEnabled { get; set; }

        /// <summary>
        /// メモ画像ファイルのパスを取得または設定する。
        /// </summary>
        public string ImagePath { get; set; }

        /// <summary>
        /// メモの種類を取得または設定する。
        /// </summary>
        public MemoType Type { get; set; }

        /// <summary>
        /// メモの色を取得または設定する。
        /// </summary>
        public MemoColor Color { get; set; }
    }
}
