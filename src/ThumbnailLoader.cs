/*
 * Loads scaled thumbnails for a list of image files on one background thread and hands each result
 * back to the thread that asked for them, followed by a single completion notice. The caller's
 * list goes into a queue guarded by a lock. The worker takes one path at a time, builds a frozen
 * bitmap through GetThumbnail, and posts progress to the captured dispatcher context. When the
 * worker ends, the completion callback runs on that context, clears the thread reference, and then
 * either starts a fresh worker for paths queued in the meantime or raises LoadThumbnailCompleted;
 * a completion from an earlier worker, posted after a newer one has started, is dropped.
 * Cancellation is a shared interlocked flag that the worker checks after every file.
 */
namespace Com.Pelvitia.PC.TouchMemo
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Threading;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;

    /// <summary>
    /// サムネイルを非同期で読み込みます。
    /// </summary>
    internal class ThumbnailLoader
    {
        #region private field
        /// <summary>
        /// LoadThumbnailのスレッドから呼び出すコールバック。
        /// </summary>
        private SendOrPostCallback m_loadThumbnailProgressChangedCallback;

        /// <summary>
        /// LoadThumbnailのスレッドから呼び出すコールバック。
        /// </summary>
        private SendOrPostCallback m_loadThumbnailCompletedCallback;

        /// <summary>
        /// サムネイルリクエストを発行したスレッド。
        /// </summary>
        private DispatcherSynchronizationContext m_requestingContext;

        /// <summary>
        /// LoadThumbnailを実行するスレッド。
        /// 実行中かどうかの判定と、CancelLoadThumbnailでのジョインに使用しています。
        /// </summary>
        private Thread m_loadThread;

        /// <summary>
        /// LoadThumbnailを中止する要求があるかどうかインターロックドで示します。
        /// </summary>
        private long m_stopLoading;

        /// <summary>
        /// m_workQueueにアクセスする際にロックするオブジェクトです。
        /// </summary>
        private object m_syncObject;

        /// <summary>
        /// LoadThumbmailするファイルのパスを格納するキューです。
        /// </summary>
        private Queue<string> m_workQueue;
        #endregion

        #region ctor
        /// <summary>
        /// <see cref="ThumbnailLoader"/>クラスの新しいインスタンスを生成します。
        /// </summary>
        public ThumbnailLoader()
        {
            // The two callbacks are bound to delegates once here, so every Post from the worker
            // reuses the same delegate objects.
            InitializeCallbackDelegate();

            // The lock object and the queue are shared by the requesting thread, which refills the
            // queue, and the worker, which drains it.
            m_syncObject = new object();
            m_workQueue = new Queue<string>();
        }
        #endregion

        #region private method
        /// <summary>
        /// コールバック関数オブジェクトを初期化します。
        /// </summary>
        private void InitializeCallbackDelegate()
        {
            m_loadThumbnailProgressChangedCallback = LoadThumbnailProgressChangedCallback;
            m_loadThumbnailCompletedCallback = LoadThumbnailCompletedCallback;
        }
        #endregion

        #region public method
        /// <summary>
        /// 非同期で発生する操作が実行中かどうかを取得します。
        /// </summary>
        /// <value>
        ///   <c>true</c> 非同期のサムネイル取得が実行中の場合、それ以外は、<c>false</c>。
        /// </value>
        public bool IsBusy
        {
            get
            {
                // m_loadThread is set when a worker starts and is cleared only by the completion
                // callback or by CancelLoadThumbnail, so this stays true after the worker loop
                // ends until its posted completion has run.
                if (m_loadThread == null)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// サムネイルのサイズを幅の最大値で指定します。
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// サムネイルのサイズを高さの最大値で指定します。
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// コンテナサイズあたりのアスペクト比の維持の值を取得または設定します。
        /// </summary>
        /// <value>
        ///   <c>true</c> 縦横比を維持した場合、それ以外は、<c>false</c>。
        /// </value>
        public bool KeepAspectRatio { get; set; }

        /// <summary>
        /// サムネイル画像を非同期で読み込みます。
        /// 読み込み中の場合は、作業キューに追加し現在実行中の読み込みが終了した時点で作業キューにある画像を引き続き読み込みます。
        /// <see cref="LoadThumbnailCompleted"/>イベントの引数で渡されるBitmapSourceはスレッドの関連付けがなくスレッド間で共用できます。
        /// </summary>
        /// <param name="imageFiles">サムネイル化するファイルの一覧。</param>
        public void LoadThumbnail(IList<string> imageFiles)
        {
            lock (m_syncObject)
            {
                // A new request replaces whatever was still waiting instead of adding to it; an
                // empty list just empties the queue.
                m_workQueue.Clear();
                foreach (string file in imageFiles)
                {
                    m_workQueue.Enqueue(file);
                }

                if (IsBusy)
                {
                    // A running worker keeps going and picks up the new paths; resetting the flag
                    // withdraws a pending CancelLoadThumbnailAsync so those paths are not dropped.
                    Interlocked.Exchange(ref m_stopLoading, 0);
                    return;
                }
            }

            // The caller must be on a thread whose current context is a
            // DispatcherSynchronizationContext, because every progress and completion post goes
            // through it; the context is captured only when a new worker is started from here.
            m_requestingContext = (DispatcherSynchronizationContext)SynchronizationContext.Current;
            // With nothing to load, no thread starts and no completion event is raised.
            if (m_workQueue.Count > 0)
            {
                StartLoadingThread();
            }
        }

        /// <summary>
        /// 画像読込スレッドを起動します．
        /// </summary>
        private void StartLoadingThread()
        {
            // Clearing the flag before the thread starts keeps an earlier cancel from stopping the
            // new run at its first check.
            Interlocked.Exchange(ref m_stopLoading, 0);
            m_loadThread = new Thread(LoadThumbnailProc);
            m_loadThread.Start();
        }

        /// <summary>
        /// サムネイル画像の読み込みを取り止めます。
        /// 読み込みスレッドの終了を待機し、その後<see cref="LoadThumbnailCompleted"/>イベントが発生します。
        /// </summary>
        public void CancelLoadThumbnail()
        {
            if (m_loadThread != null)
            {
                // Join blocks the caller until the worker exits. The worker only uses Post, which
                // does not wait, so it can finish even when the caller is the dispatcher thread;
                // the completion post it leaves behind runs later on that thread.
                Interlocked.Exchange(ref m_stopLoading, 1);

                m_loadThread.Join();
                m_loadThread = null;
            }
        }

        /// <summary>
        /// サムネイル画像の読み込みを取り止めます。
        /// 非同期に発生する操作となり、終了時に<see cref="LoadThumbnailCompleted"/>イベントが発生します。
        /// </summary>
        public void CancelLoadThumbnailAsync()
        {
            // Only raises the flag. The worker notices it after its current file, and the
            // completion callback then sees the flag set and raises LoadThumbnailCompleted with
            // Cancelled true instead of restarting.
            Interlocked.Exchange(ref m_stopLoading, 1);
        }

        /// <summary>
        /// サムネイルの読み込みを実行します． 
        /// </summary>
        private void LoadThumbnailProc()
        {
            Exception error = null;
            bool cancelled = false;
            try
            {
                while (true)  // ループ回数が決まらないので無限ループで
                {
                    string path = string.Empty;
                    // The lock covers only the dequeue, so LoadThumbnail can replace the queue
                    // while a file is being decoded.
                    lock (m_syncObject)
                    {
                        if (m_workQueue.Count <= 0)
                        {
                            break;
                        }

                        path = m_workQueue.Dequeue();
                    }

                    Exception err = null;
                    BitmapSource thumbnail = null;

                    try
                    {
                        // A failure for one file, such as a missing or undecodable file, is kept
                        // in err and reported with that path, and the loop moves on to the next
                        // file.
                        thumbnail = GetThumbnail(path, Width, Height, KeepAspectRatio);
                        // Freezing lets a bitmap created on this worker be used on the requesting
                        // thread.
                        thumbnail.Freeze();
                    }
                    catch (Exception e)
                    {
                        err = e;
                    }

                    // The flag is checked before posting, so a thumbnail finished after a cancel
                    // request is discarded instead of reported.
                    if (Interlocked.Read(ref m_stopLoading) == 1)
                    {
                        cancelled = true;
                        break;
                    }

                    var args = new LoadThumbnailProgressChangedEventArgs(1, null, path, thumbnail, err);
                    m_requestingContext.Post(m_loadThumbnailProgressChangedCallback, args);
                    if (Interlocked.Read(ref m_stopLoading) == 1)
                    {
                        cancelled = true;
                        break;
                    }

                    // Pauses 100 milliseconds between files.
                    Thread.Sleep(100);
                }
            }
            catch (Exception err)
            {
                // Only failures outside the per-file handling land here; they end the run and are
                // passed on as the completion error.
                error = err;
            }

            // Runs on every exit path, so exactly one completion post follows each worker run.
            FinishLoadingThumbnail(error, cancelled);
        }

        /// <summary>
        /// 指定されたパスの画像からサムネイルを生成する。
        /// </summary>
        /// <param name="path">画像ファイルのパス。</param>
        /// <param name="width">幅。</param>
        /// <param name="height">高さ。</param>
        /// <param name="keepAspectRatio">アスペクト比を維持するか。</param>
        /// <returns>生成した画像。</returns>
        public static BitmapSource GetThumbnail(string path, int width, int height, bool keepAspectRatio)
        {
            BitmapSource thumbnail = null;
            // The share flags let other processes keep writing to or deleting the file while it is
            // read. Closing the stream at the end of the block is fine because
            // GetScaleTransformedBitmap returns a copy loaded fully into memory.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                //// 画像形式の指定を使用してフレームワークに形式を自動判別させるのではなく、PngBitmapDecoderなどを使って直接形式を指定しても良い
                BitmapDecoder imagedecoder = BitmapDecoder.Create(fs, BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.Default);
                // Only the first frame is used, so a multi-frame image such as an animated GIF
                // gives a thumbnail of its first frame.
                thumbnail = MiscellaneousHelper.GetScaleTransformedBitmap(imagedecoder.Frames[0], width, height, keepAspectRatio);
            }

            return thumbnail;
        }

        /// <summary>
        /// 非同期でのサムネイル画像習得の終了を通知します。
        /// </summary>
        /// <param name="exception">発生した例外。</param>
        /// <param name="canceled">キャンセルされたかどうあか。</param>
        private void FinishLoadingThumbnail(Exception exception, bool canceled)
        {
            // The worker thread goes along as the user state so the callback can tell its own run's
            // completion from one left behind by a worker that CancelLoadThumbnail let go of.
            var args = new AsyncCompletedEventArgs(exception, canceled, Thread.CurrentThread);
            m_requestingContext.Post(m_loadThumbnailCompletedCallback, args);
        }
        #endregion

        #region protected method
        #region LoadThumbnailProgressChanged
        /// <summary>
        /// プログレス値が変更し、サムネイル画像を取得した時に送信されます。
        /// </summary>
        public event EventHandler<LoadThumbnailProgressChangedEventArgs> LoadThumbnailProgressChanged;

        /// <summary>
        /// <see cref="LoadThumbnailProgressChanged"/>イベントを発生させます。
        /// </summary>
        /// <param name="e">メソッドに渡すイベント データ。</param> 
        protected virtual void OnLoadThumbnailProgressChanged(LoadThumbnailProgressChangedEventArgs e)
        {
            EventHandler<LoadThumbnailProgressChangedEventArgs> handler = LoadThumbnailProgressChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// LoadImageThumbnailスレッドから実行するコールバック。
        /// </summary>
        /// <param name="state">このスレッドから渡された状態の情報。</param>
        private void LoadThumbnailProgressChangedCallback(object state)
        {
            OnLoadThumbnailProgressChanged(state as LoadThumbnailProgressChangedEventArgs);
        }
        #endregion

        #region LoadThumbnailCompleted
        /// <summary>
        /// 非同期でのサムネイル画像の習得が取り消されると、発生、またはエラーを発生しない時に送信されます。
        /// </summary>
        public event EventHandler<AsyncCompletedEventArgs> LoadThumbnailCompleted;

        /// <summary>
        /// <see cref="LoadThumbnailCompleted"/>イベントを発生させます。
        /// </summary>
        /// <param name="e">メソッドに渡すイベント データ。</param> 
        protected virtual void OnLoadThumbnailCompleted(AsyncCompletedEventArgs e)
        {
            EventHandler<AsyncCompletedEventArgs> handler = LoadThumbnailCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// LoadImageThumbnailスレッドから実行するコールバック。
        /// </summary>
        /// <param name="state">このスレッドから渡された状態の情報。</param>
        private void LoadThumbnailCompletedCallback(object state)
        {
            // Runs on the requesting thread after the worker has left its loop. A completion from a
            // worker that CancelLoadThumbnail let go of, arriving after LoadThumbnail has started a
            // newer worker, is dropped; the newer worker's own completion follows.
            var args = state as AsyncCompletedEventArgs;
            if ((m_loadThread != null) && (m_loadThread != args.UserState))
            {
                return;
            }

            m_loadThread = null;

            // キューにたまっていた場合は継続して起動
            if ((m_workQueue.Count > 0) && (Interlocked.Read(ref m_stopLoading) == 0)) 
            {
                // Paths that LoadThumbnail queued after the worker had already found the queue
                // empty are loaded by a new worker, and the completion event is held back until
                // that run ends.
                StartLoadingThread();
            }
            else
            {
                // The event carries the error and cancel state of the last worker run.
                OnLoadThumbnailCompleted(args);
            }
        }
        #endregion
        #endregion
    }
}
