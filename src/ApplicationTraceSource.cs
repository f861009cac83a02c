namespace Com.Pelvitia.PC.TouchMemo
{
    using System.Diagnostics;

    /// <summary>
    /// アプリケーション全体で共有するトレースの出力先です。
    /// </summary>
    internal static class ApplicationTraceSource
    {
        /// <summary>
        /// トレースソース。すべてのレベルのイベントを出力します。
        /// </summary>
        private static readonly TraceSource s_traceSource = new TraceSource("TouchMemo", SourceLevels.All);

        /// <summary>
        /// トレースイベントのメッセージを出力します。
        /// </summary>
        /// <param name="eventType">イベントの種類。</param>
        /// <param name="id">イベントの識別子。</param>
        /// <param name="message">メッセージ。</param>
        public static void TraceEvent(TraceEventType eventType, int id, string message)
        {
            s_traceSource.TraceEvent(eventType, id, message);
        }
    }
}
