using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace FendaVia.Em2s.Diagnostics {
    /// <summary>
    /// Represents a <see cref="TraceListener"/> that handles <see cref="LogEntry"/> objects.
    /// </summary>
    public abstract class LogEntryTraceListenerBase : TraceListener {

        /// <summary>
        /// Represents the application attribute of a log entry trace listener.
        /// </summary>
        private const string ApplicationAttribute = "application";

        /// <summary>
        /// Used to synchronize access to <see cref="application"/>.
        /// </summary>
        private readonly object applicationLock;

        /// <summary>
        /// Stores the name of the application that the log entries are being written for.
        /// </summary>
        private string application;

        #region Protected Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LogEntryTraceListenerBase"/> class with the
        /// specified application.
        /// </summary>
        /// <param name="application">The name of the application that the log entries are being written for.</param>
        protected LogEntryTraceListenerBase(string application)
            : this() {

            // The attribute name is given as the parameter name, so the error points at the
            // configuration attribute instead of the constructor argument.
            ValidationHelper.IsNotNullOrWhiteSpace(application, ApplicationAttribute);
            this.application = application;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogEntryTraceListenerBase"/> class.
        /// </summary>
        protected LogEntryTraceListenerBase() {
            applicationLock = new object();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the name of the application that the log entries are being written for.
        /// </summary>
        /// <value>The name of the application that the log entries are being written for.</value>
        public string Application {
            get {
                //
                // The application is lazy loaded here to avoid a performance hit during the listener
                // construction and to avoid having to discover the process name until the listener is
                // actually used.
                if (application == null) {
                    // The check is repeated under the lock so that only one thread sets the name.
                    // The name is fixed after the first read.
                    lock (applicationLock) {
                        if (application == null) {
                            // An application attribute in the listener's configuration takes
                            // priority. Attributes are only filled in after construction, which is
                            // why this lookup waits until first use.
                            if (Attributes.ContainsKey(ApplicationAttribute)) {
                                application = Attributes[ApplicationAttribute];
                            }
                            else {
                                // Without the attribute, the process name becomes the application
                                // name, so every listener in one process without the attribute
                                // reports the same name.
                                application = Process.GetCurrentProcess().ProcessName;
                            }
                        }
                    }
                }

                return application;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Writes the specified log entry.
        /// </summary>
        /// <param name="entry">The log entry to write.</param>
        public abstract void WriteEntry(LogEntry entry);

        /// <summary>
        /// Traces a trace data message.
        /// </summary>
        /// <param name="eventCache">Information about this trace event.</param>
        /// <param name="source">The source of the trace message.</param>
        /// <param name="eventType">The type of trace message being traced.</param>
        /// <param name="id">The ID for the trace message.</param>
        /// <param name="data">The trace data message.</param>
        public override void TraceData(
            TraceEventCache eventCache,
            string source,
            TraceEventType eventType,
            int id,
            object data) {

            TraceData(eventCache, source, eventType, id, new object[] { data });
        }

        /// <summary>
        /// Traces a trace data message.
        /// </summary>
        /// <param name="eventCache">Information about this trace event.</param>
        /// <param name="source">The source of the trace message.</param>
        /// <param name="eventType">The type of trace message being traced.</param>
        /// <param name="id">The ID for the trace message.</param>
        /// <param name="data">The array of trace data message.</param>
        public override void TraceData(
            TraceEventCache eventCache,
            string source,
            TraceEventType eventType,
            int id,
            params object[] data) {

            // An empty data array writes no entry at all. Null items are dropped and the rest are
            // joined with ", ". For example, { 1, null, "x" } gives "1, x".
            if (data.Length > 0) {
                string message = String.Join(
                    ", ",
                    data.Where(d => d != null).Select(d => d.ToString()));

                // If every item is null, the message is empty. LogEntry refuses empty or
                // whitespace messages, so this call throws.
                TraceEvent(eventCache, source, eventType, id, message);
            }
        }

        /// <summary>
        /// Traces a trace event message.
        /// </summary>
        /// <param name="eventCache">Information about this trace event.</param>
        /// <param name="source">The source of the trace message.</param>
        /// <param name="eventType">The type of trace message being traced.</param>
        /// <param name="id">The ID for the trace message.</param>
        /// <param name="format">The format of the trace message.</param>
        /// <param name="args">The array of event args to include as part of the formatted message.</param>
        public override void TraceEvent(
            TraceEventCache eventCache,
            string source,
            TraceEventType eventType,
            int id,
            string format,
            params object[] args) {

            // When args is null, the format string is used as the message without formatting, so
            // braces in it do not cause a format error.
            if (args == null) {
                TraceEvent(eventCache, source, eventType, id, format);
            }
            else {
                // Formatting uses the current culture, so numbers and dates in the message follow
                // the thread's culture settings.
                TraceEvent(eventCache, source, eventType, id, StringHelper.FormatCurrentCulture(format, args));
            }
        }

        /// <summary>
        /// Traces a trace event message.
        /// </summary>
        /// <param name="eventCache">Information about this trace event.</param>
        /// <param name="source">The source of the trace message.</param>
        /// <param name="eventType">The type of trace message being traced.</param>
        /// <param name="id">The ID for the trace message.</param>
        /// <param name="message">The trace message.</param>
        public override void TraceEvent(
            TraceEventCache eventCache,
            string source,
            TraceEventType eventType,
            int id,
            string message) {

            //
            // This access is to get the Application property prior to calling Thread.CurrentPrincipal
            // so that the log manager is constructed early on to avoid hitting a StackOverflowException.
            // The problem with access the Thread.CurrentPrincipal early in the application lifecycle
            // is that the log manager is not inplace and constructed yet since it relies on the database
            // which, in turn, relies on the Identity of the application user which, in turn, needs the
            // Thread.CurrentPrincipal to get associate the user information.
            _ = Application;

            //
            // Can't use Thread.CurrentPrincipal directly because if the current thread principal is null
            // (it's default value) then accessing Identity will throw a NullReferenceException.
            var user = Thread.CurrentPrincipal == null ||
                       Thread.CurrentPrincipal.Identity == null ||
                       Thread.CurrentPrincipal.Identity.Name == null
                ? String.Empty
                : Thread.CurrentPrincipal.Identity.Name;

            // eventCache.DateTime is used as given, and LogEntry requires it to be UTC.
            // Application is read again here, but it is already cached by the earlier access.
            WriteEntry(new LogEntry(
                eventCache.DateTime,
                Application,
                source,
                eventType,
                message,
                user));
        }

        /// <summary>
        /// Writes a message to this instance's listeners.
        /// </summary>
        /// <param name="message">The message to write.</param>
        public override void Write(string message) {
            // Write and WriteLine behave the same, so every partial write becomes its own
            // Information entry with no line joining.
            WriteLine(message);
        }

        /// <summary>
        /// Writes a message to this instance's listeners.
        /// </summary>
        /// <param name="message">The message to write.</param>
        public override void WriteLine(string message) {
            // The listener's own Name is used as the source, and the event id is always 0.
            TraceEvent(new TraceEventCache(), Name, TraceEventType.Information, 0, message);
        }

        /// <summary>
        /// Gets the supported attributes.
        /// </summary>
        /// <returns>Returns the array of supported attributes.</returns>
        protected override string[] GetSupportedAttributes() {
            // Only "application" is declared here, so the trace configuration accepts that
            // attribute on this listener.
            return new string[] { ApplicationAttribute };
        }
        #endregion
    }
}
