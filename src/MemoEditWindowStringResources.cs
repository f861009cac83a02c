using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Com.Pelvitia.PC.TouchMemo
{
    internal class MemoEditWindowStringResources
    {
        public MemoEditWindowStringResources()
        {
        }

        /// <summary>
        /// メモ編集ウィンドウのタイトルを取得または設定する。
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// メモ編集ウィンドウの新規メモ使用のラベルのテキストを取得または設定する。
        /// </summary>
        public string NewMemoLabelText { get; set; }

        /// <summary>
        /// メモ編集ウィンドウの編集使用のラベルのテキストを取得または設定する。
        /// </summary>
        public string EditMemoLabelText { get; set; }

        /// <summary>
        /// メモ編集ウィンドウの保存ボタンのテキストを取得または設定する。
        /// </summary>
        public string SaveButtonText { get; set; }

        /// <summary>
        /// メモ編集ウィンドウのキャンセルボタンのテキストを取得または設定する。
        /// </summary>
        public string CancelButtonText { get; set; }

        /// <summary>
        /// メモ編集ウィンドウの削除ボタンのテキストを取得または設定する。
        /// </summary>
        public string DeleteButtonText { get; set; }

        /// <summary>
        /// メモ編集ウィンドウの削除ボタン横の説明ラベルのテキストを取得または設定する。
        /// </summary>
        public string DeleteDescriptionLabelText { get; set; }

        /// <summary>
        /// メモ編集ウィンドウの編集取消ボタンのテキストを取得または設定する。
        /// </summary>
        public string ResetButtonText { get; set; }

        /// <summary>
        /// メモ編集ウィンドウのメモ選択エリアのラベルのテキストを取得または設定する。
        /// </summary>
        public string MemoSelectionAreaLabelText { get; set; }

        /// <summary>
        /// メモ編集ウィンドウのメモ色選択エリアのラベルのテキストを取得または設定する。
        /// </summary>
        public string MemoColorLabelText { get; set; }

        /// <summary>
        /// メモ編集ウィンドウのメモ形選択エリアのラベルのテキストを取得または設定する。
        /// </summary>
        public string MemoShapeLabelText { get; set; }

        /// <summary>
        /// メモ編集ウィンドウのペン色選択エリアのラベルのテキストを取得または設定する。
        /// </summary>
        public string PenColorSelectionAreaLabelText { get; set; }

        /// <summary>
        /// メモ編集ウィンドウのテキスト付箋のフォントを取得または設定する。
        /// </summary>
        public FontFamily TextMemoFont { get; set; }

        /// <summary>
        /// メモ編集ウィンドウのテキスト付箋のフォントの太さを取得または設定する。
        /// </summary>
        public FontWeight TextMemoFontWeight { get; set; }

        /// <summary>
        /// メモ編集ウィンドウのテキスト付箋のフォントの大きさを取得または設定する。
        /// </summary>
        public Double TextMemoFontSize { get; set; }

        /// <summary>
        /// メモ編集ウィンドウのテキスト付箋に入力可能な文字列の最大の行数を取得または設定する。
        /// </summary>
        public int TextMemoMaximumLineCount { get; set; }

        /// <summary>
        /// メモ編集ウィンドウのテキスト付箋に入力可能な文字列の最大の長さを取得または設定する。
        /// </summary>
        public int TextMemoMaximumLength { get; set; }
    }
}
