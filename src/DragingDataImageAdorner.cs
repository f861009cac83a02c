/*
 * Draws a preview of a file being dragged over an element: a framed box sized by ImageSize near
 * the pointer, with the image fitted inside it. The adorned element's PreviewDragOver stores the
 * pointer position and asks the adorner layer to redraw, and OnRender places the box from that
 * position each time. Setting Image or ImageSize triggers a redraw at once only while the adorner
 * is visible.
 */
namespace Com.Pelvitia.PC.TouchMemo
{
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// 画像等のファイルをドラッグしている画像のアドーナ。
    /// </summary>
    internal class DragingDataImageAdorner : Adorner
    {
        /// <summary>
        /// ドラッグ中の画像。
        /// </summary>
        private BitmapSource m_image;

        /// <summary>
        /// ドラッグ中の画像サイズ。
        /// </summary>
        public Size m_imageSize;

        /// <summary>
        /// マウス位置。
        /// </summary>
        private Point m_mousePosition;

        /// <summary>
        /// DragingDataImageAdornerを初期化する。
        /// </summary>
        /// <param name="adornedElement">アドーナを適用する要素。</param>
        public DragingDataImageAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            // Uses the tunneling preview event, which reaches the adorned element before any of
            // its children.
            adornedElement.PreviewDragOver += new DragEventHandler(AdornedElement_PreviewDragOver);
        }

        /// <summary>
        /// ドラッグ中の画像を取得または設定する。
        /// </summary>
        /// <value>
        /// ドラッグ中の画像。
        /// </value>
        public BitmapSource Image
        {
            get
            {
                return m_image;
            }

            set
            {
                m_image = value;
                
                // While the adorner is hidden no redraw is requested, and the new value is used at
                // the next render.
                if (Visibility == System.Windows.Visibility.Visible) 
                {
                    AdornerLayer.GetAdornerLayer(AdornedElement).Update();
                }
            }
        }

        /// <summary>
        /// ドラッグ中の画像サイズを取得または設定する。
        /// </summary>
        /// <value>
        /// ドラッグ中の画像サイズ。
        /// </value>
        public Size ImageSize
        {
            get
            {
                return m_imageSize;
            }

            set
            {
                m_imageSize = value;

                if (Visibility == System.Windows.Visibility.Visible)
                {
                    AdornerLayer.GetAdornerLayer(AdornedElement).Update();
                }
            }
        }

        /// <summary>
        /// アドーナを適用する要素上でドラッグオーバーされた。
        /// </summary>
        /// <param name="sender">イベント送信者。</param>
        /// <param name="e">イベントパラメタ。</param>
        private void AdornedElement_PreviewDragOver(object sender, DragEventArgs e)
        {
            // The position is relative to the adorned element, the same space in which OnRender
            // draws.
            m_mousePosition = e.GetPosition(AdornedElement);
            
            AdornerLayer.GetAdornerLayer(AdornedElement).Update();
        }

        /// <summary>
        /// アドーナが描画する、ドラッグデータイメージを表示する。
        /// </summary>
        /// <param name="drawingContext">描画コンテキスト。</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            SolidColorBrush back = new SolidColorBrush(Color.FromArgb(255, 100, 200, 255));
            SolidColorBrush foreground = new SolidColorBrush(Color.FromArgb(255, 100, 100, 255));
            Pen pen = new Pen(foreground, 1);

            // The box is centred horizontally on the pointer with 90 percent of its height above
            // it; for ImageSize 100x80 at pointer (300,200) it spans x 250 to 350 and y 128 to
            // 208.
            Rect rect = new Rect(m_mousePosition.X - m_imageSize.Width / 2, m_mousePosition.Y - m_imageSize.Height * 0.9, m_imageSize.Width, m_imageSize.Height);

            Rect inflatedRect = rect;
            // The background is 2 units larger on each side, which leaves a visible frame around
            // the image.
            inflatedRect.Inflate(2, 2);

            // ドラッグしている位置に表示
            drawingContext.DrawRectangle(back, pen, inflatedRect);

            if (m_image != null)
            {
                // Width and Height are the image's size in device-independent units. The smaller
                // ratio fits the image inside the box with its aspect ratio kept, anchored at the
                // box's top-left corner; for example, a 200x100 image in a 100x80 box gives rates
                // 0.5 and 0.8 and is drawn at 100x50.
                double widthRate = m_imageSize.Width / m_image.Width;
                double heightRate = m_imageSize.Height / m_image.Height;
                if (widthRate < heightRate)
                {
                    rect.Height = m_image.Height * widthRate;
                }
                else
                {
                    rect.Width = m_image.Width * heightRate;
                }

                // ドラッグしている画像を表示
                drawingContext.DrawImage(m_image, rect);
            }

            base.OnRender(drawingContext);
        }
    }
}
