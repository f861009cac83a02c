namespace Com.Pelvitia.PC.TouchMemo
{
    using System;
    using System.ComponentModel;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// <see cref="ThumbnailLoader.LoadThumbnailProgressChanged"/>イベントのデータを提供します。
    /// </summary>
    internal class LoadThumbnailProgressChangedEventArgs : ProgressChangedEventArgs
    {
        /// <summary>
        /// <see cref="LoadThumbnailProgressChangedEventArgs"/>クラスの新しいインスタンスを生成します。
        /// </summary>
        /// <param name="progressPercentage">進捗率。</param>
        /// <param name="userState">ユーザー状態。</param>
        /// <param name="path">読み込んだ画像ファイルのパス。</param>
        /// <param name="thumbnail">読み込んだサムネイル。読み込みに失敗した場合は<see langword="null"/>。</param>
        /// <param name="error">読み込み中に発生した例外。</param>
        public LoadThumbnailProgressChangedEventArgs(int progressPercentage, object userState, string path, BitmapSource thumbnail, Exception error)
            : base(progressPercentage, userState)
        {
            Path = path;
            Thumbnail = thumbnail;
            Error = error;
        }

        /// <summary>
        /// 読み込んだ画像ファイルのパスを取得する。
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// 読み込んだサムネイルを取得する。
        /// </summary>
        public BitmapSource Thumbnail { get; private set; }

        /// <summary>
        /// 読み込み中に発生した例外を取得する。
        /// </summary>
        public Exception Error { get; private set; }
    }
}
