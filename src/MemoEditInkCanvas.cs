namespace Com.Pelvitia.PC.TouchMemo
{
    using System.Windows.Controls;
    using System.Windows.Input.StylusPlugIns;

    /// <summary>
    /// メモ編集のための独自拡張を取り入れた、InkCanvasクラスです。
    /// インクのリアルタイムレンダリングを拡張し、独自の線の描画を行なえます。
    /// </summary>
    internal class MemoEditInkCanvas : InkCanvas
    {
        /// <summary>
        /// <see cref="MemoEditInkCanvas"/>クラスの新しいインスタンスを生成します。
        /// </summary>
        public MemoEditInkCanvas()
            : base()
        {
            // 独自の描画を行うDynamicRenderer
            DynamicRenderer = new MemoEditInkDynamicRenderer();
        }
    }
}
