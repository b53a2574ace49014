namespace FendaVia.Em2s.Diagnostics {
    /// <summary>
    /// Represents a trace listener that published log messages to the log manager.
    /// </summary>
    public sealed class LogManagerTraceListener : LogEntryTraceListenerBase {

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LogManagerTraceListener"/> class with the
        /// specified application.
        /// </summary>
        /// <param name="application">The name of the application that the trace events are being
        /// written for.</param>
        public LogManagerTraceListener(string application)
            : base(application) {

            // The base constructor already checks this value, so this only repeats the same check.
            ValidationHelper.IsNotNullOrWhiteSpace(application, nameof(application));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogManagerTraceListener"/> class.
        /// </summary>
        public LogManagerTraceListener() {
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Writes the specified log entry to the log manager.
        /// </summary>
        /// <param name="entry">The log entry to write.</param>
        public override void WriteEntry(LogEntry entry) {
            ValidationHelper.IsNotNull(entry, nameof(entry));
            // Reading Current creates the manager and its provider on first use, so the first
            // trace message can cause configuration loading and reflection errors.
            if (LogManager.Current != null) {
                LogManager.Current.Log(entry);
            }
        }
        #endregion
    }
}
