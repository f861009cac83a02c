/*
 * Pairs a memo with a thumbnail that can be assigned after construction, raising a change
 * notification so that bound UI shows the image once it arrives. The memo is fixed when the object
 * is built; only the thumbnail changes.
 */
namespace Com.Pelvitia.PC.TouchMemo
{
    using System.ComponentModel;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// メモ一覧のボタンにバインドする、メモとそのサムネイルの組です。
    /// </summary>
    public class MemoThumbnailData : INotifyPropertyChanged
    {
        /// <summary>
        /// サムネイル画像。
        /// </summary>
        private BitmapSource m_thumbnail;

        /// <summary>
        /// <see cref="MemoThumbnailData"/>クラスの新しいインスタンスを生成します。
        /// </summary>
        /// <param name="memoData">表示するメモのデータ。</param>
        public MemoThumbnailData(MemoData memoData)
        {
            MemoData = memoData;
        }

        /// <summary>
        /// プロパティ値が変更されたときに発生します。
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// メモのデータを取得する。
        /// </summary>
        public MemoData MemoData { get; private set; }

        /// <summary>
        /// サムネイル画像を取得または設定する。
        /// 設定するとバインド先の表示も更新されます。
        /// </summary>
        public BitmapSource Thumbnail
        {
            get
            {
                return m_thumbnail;
            }

            set
            {
                m_thumbnail = value;

                // Copying the handler to a local before the null check means an unsubscribe on
                // another thread between the check and the call cannot cause a null call.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    // The event is raised on every assignment, even when the same image is set
                    // again.
                    handler(this, new PropertyChangedEventArgs("Thumbnail"));
                }
            }
        }
    }
}
