/*
 * Draws live ink by building, for each batch of new stylus points, a Stroke that starts at the
 * last point of the previous batch and rendering it with the current DrawingAttributes. Carrying
 * that one point across OnDraw calls joins the batches into a continuous line. OnStylusDown clears
 * the point so that a new line does not join the old one.
 */
namespace Com.Pelvitia.PC.TouchMemo
{
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Input.StylusPlugIns;
    using System.Windows.Media;

    /// <summary>
    /// <see cref="MemoEditInkCanvas"/>のインクのリアルタイムレンダリングを行う、DynamicRendererクラスです。
    /// 入力中の線を、収集後のストロークと同じく<see cref="Stroke"/>として描画します。
    /// </summary>
    internal class MemoEditInkDynamicRenderer : DynamicRenderer
    {
        /// <summary>
        /// 直前に描画した点。線の始まりでは<see langword="null"/>。
        /// </summary>
        private StylusPoint? m_lastStylusPoint;

        /// <summary>
        /// 線の入力が始まったときに、直前の線とのつながりを断ちます。
        /// </summary>
        /// <param name="rawStylusInput">スタイラスからの入力。</param>
        protected override void OnStylusDown(RawStylusInput rawStylusInput)
        {
            m_lastStylusPoint = null;
            base.OnStylusDown(rawStylusInput);
        }

        /// <summary>
        /// 新しく入力された点を、直前の点からつながる<see cref="Stroke"/>として描画します。
        /// </summary>
        /// <param name="drawingContext">描画先。</param>
        /// <param name="stylusPoints">新しく入力された点。</param>
        /// <param name="geometry">既定の描画で使われるジオメトリ。</param>
        /// <param name="fillBrush">既定の描画で使われるブラシ。</param>
        protected override void OnDraw(DrawingContext drawingContext, StylusPointCollection stylusPoints, Geometry geometry, Brush fillBrush)
        {
            // An empty batch returns before m_lastStylusPoint is touched, so the join point from
            // the previous batch is kept.
            if (stylusPoints.Count == 0)
            {
                return;
            }

            // Building on the incoming description gives the carried point and the new points one
            // shared property layout.
            var points = new StylusPointCollection(stylusPoints.Description);
            if (m_lastStylusPoint.HasValue)
            {
                points.Add(m_lastStylusPoint.Value);
            }

            points.Add(stylusPoints);
            // For batches (p1, p2) and then (p3), the second stroke is drawn from p2 to p3, which
            // closes the gap between the batches.
            m_lastStylusPoint = stylusPoints[stylusPoints.Count - 1];

            new Stroke(points, DrawingAttributes).Draw(drawingContext);
        }
    }
}
