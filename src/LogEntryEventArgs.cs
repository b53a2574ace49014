using System;

namespace FendaVia.Em2s.Diagnostics {
    /// <summary>
    /// Represents a <see cref="LogEntry"/> with its associated event data.
    /// </summary>
    public sealed class LogEntryEventArgs : EventArgs {

        /// <summary>
        /// Stores the log entry.
        /// </summary>
        private readonly LogEntry entry;

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LogEntryEventArgs"/> class with the specified
        /// log entry.
        /// </summary>
        /// <param name="entry">The log entry.</param>
        public LogEntryEventArgs(LogEntry entry) {
            // Handlers can read Entry without a null check because a null entry is refused here.
            ValidationHelper.IsNotNull(entry, nameof(entry));
            this.entry = entry;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the log entry.
        /// </summary>
        /// <value>The log entry.</value>
        public LogEntry Entry {
            get { return entry; }
        }
        #endregion
    }
}
