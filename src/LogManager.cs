using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Reflection;
using System.Threading;

namespace FendaVia.Em2s.Diagnostics {
    /// <summary>
    /// Represents a log manager that consolidates and handles <see cref="LogEntry"/> objects.
    /// </summary>
    public sealed class LogManager {

        /// <summary>
        /// Used to synchronize access to initialization.
        /// </summary>
        private static readonly object sync = new object();

        /// <summary>
        /// Stores the current instance.
        /// </summary>
        private static LogManager current;

        /// <summary>
        /// Stores the current log manager provider.
        /// </summary>
        private static ILogProvider provider;

        #region Private Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LogManager"/> class.
        /// </summary>
        private LogManager() {
        }
        #endregion

        #region Public Events

        /// <summary>
        /// Occurs when the log manager receives a new log entry.
        /// </summary>
        public event EventHandler<LogEntryEventArgs> NewLogEntry;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the current log manager.
        /// </summary>
        /// <value>The current log manager.</value>
        public static LogManager Current {
            get {
                if (current == null) {
                    lock (sync) {
                        if (current == null) {
                            // The provider is set up before the instance is published. If provider
                            // setup throws, current stays null and the next access tries again.
                            InitializeProvider();
                            current = new LogManager();
                        }
                    }
                }

                return current;
            }
        }
        #endregion

        #region Public Static Methods

        /// <summary>
        /// Registers a new log provider that is first set from the configuration files.
        /// </summary>
        /// <param name="provider">The log provider to register.</param>
        public static void RegisterProvider(ILogProvider provider) {
            ValidationHelper.IsNotNull(provider, nameof(provider));
            lock (sync) {
                //
                // This guard conditional is here to avoid an expensive resolve of the Code Contracts binary
                // from the add-in for code paths that are unreachable when building the application in
                // Release.
                if (current != null) {
                    // The provider cannot be replaced once Current has been created, because the
                    // instance would keep using the provider it started with. RegisterProvider
                    // must therefore run before the first logging call.
                    throw new InvalidOperationException(DiagnosticsResources.LogManagerAlreadyCreated);
                }

                // A provider registered here takes priority over configuration, because
                // InitializeProvider only reads the configuration when provider is still null.
                LogManager.provider = provider;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Adds a water quality log entry.
        /// </summary>
        /// <param name="dateTime">The date and time that the entry was created.</param>
        /// <param name="application">The name of the application that the entry is associated with.</param>
        /// <param name="source">The source that the entry originated from.</param>
        /// <param name="type">The type of message the entry represents.</param>
        /// <param name="message">The message that the entry represents.</param>
        public void Log(
            DateTime dateTime,
            string application,
            string source,
            TraceEventType type,
            string message) {

            ValidationHelper.IsUtcDateTime(dateTime, nameof(dateTime));
            ValidationHelper.IsNotNullOrWhiteSpace(application, nameof(application));
            ValidationHelper.IsNotNullOrWhiteSpace(source, nameof(source));
            ValidationHelper.IsDefined(type, nameof(type));
            ValidationHelper.IsNotNullOrWhiteSpace(message, nameof(message));

            // The current thread principal is null by default, and then the user is empty, as in
            // the trace listener.
            var user = Thread.CurrentPrincipal?.Identity?.Name ?? String.Empty;

            Log(new LogEntry(dateTime, application, source, type, message, user));
        }

        /// <summary>
        /// Searchs the existing water quality log entries.
        /// </summary>
        /// <param name="criteria">The criteria used to search for the log entries.</param>
        /// <returns>Returns all the affected <see cref="LogEntry"/> objects constrained by the specified
        /// criteria.</returns>
        public Page<LogEntry> Find(LogEntryCriteria criteria) {
            ValidationHelper.IsNotNull(criteria, nameof(criteria));
            // Find relies on provider having been set, which happens when Current is first read.
            // Searches go straight to the provider and raise no events.
            return provider.Find(criteria);
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Adds a log entry and triggers the <see cref="NewLogEntry"/> event.
        /// </summary>
        /// <param name="entry">The log entry to add.</param>
        internal void Log(LogEntry entry) {
            ValidationHelper.IsNotNull(entry, nameof(entry));
            // The entry is stored before subscribers hear about it. If the provider throws, no
            // event is raised.
            provider.Log(new LogEntry[] { entry });

            // The event field is read once, so a handler removed by another thread cannot cause a
            // null call.
            var handler = NewLogEntry;
            if (handler != null) {
                handler(this, new LogEntryEventArgs(entry));
            }
        }

        /// <summary>
        /// Adds a list of log entries and triggers the <see cref="NewLogEntry"/> event for each entry.
        /// </summary>
        /// <param name="entries">The list of log entries to add.</param>
        internal void Log(IReadOnlyList<LogEntry> entries) {
            // Entries go to the provider as one batch. Events are raised afterward, in list order,
            // one for each entry.
            ValidationHelper.AllItemsAreNotNull(entries, nameof(entries));
            provider.Log(entries);

            var handler = NewLogEntry;
            if (handler != null) {
                foreach (var entry in entries) {
                    handler(this, new LogEntryEventArgs(entry));
                }
            }
        }
        #endregion

        #region Private Static Methods

        /// <summary>
        /// Initialize the provider in this instance.
        /// </summary>
        private static void InitializeProvider() {
            if (provider == null) {
                // With no provider in configuration, the dummy provider is used. It drops every
                // entry and always returns an empty page.
                if (!String.IsNullOrWhiteSpace(DiagnosticsSection.Current.LogManager.Provider)) {
                    //
                    // Resolve the type from the current assembly and those referenced based on
                    // the type name and status of the ignoreCase argument.
                    var providerType = ReflectionHelper.GetType(
                        DiagnosticsSection.Current.LogManager.Provider,
                        false);

                    if (providerType == null) {
                        //
                        // The type cannot be found. It's either not in an assembly referenced here
                        // or simply doesn't exist altogether.
                        throw new InvalidOperationException(
                            StringHelper.FormatCurrentCulture(DiagnosticsResources.LogProviderTypeInvalid,
                            DiagnosticsSection.Current.LogManager.Provider));
                    }

                    //
                    // Check to see that this provide type is, in fact, derived from this type.
                    if (!typeof(ILogProvider).IsAssignableFrom(providerType)) {
                        throw new InvalidOperationException(
                            StringHelper.FormatCurrentCulture(DiagnosticsResources.LogProviderNotLogProviderType,
                                providerType.FullName, typeof(ILogProvider).Name));
                    }

                    //
                    // Check to see if the provider type has a static create method.
                    var create = providerType.GetMethod("Create", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

                    if (create == null) {
                        throw new InvalidOperationException(StringHelper.FormatCurrentCulture(
                            DiagnosticsResources.LogProviderWithNoStaticCreateMethod,
                            providerType.FullName));
                    }

                    //
                    // Check to see that the static create method returns an instance of the provider.
                    if (create.ReturnType != providerType) {
                        throw new InvalidOperationException(StringHelper.FormatCurrentCulture(
                            DiagnosticsResources.LogProviderWithCreateMethodNoReturnLogProvider,
                            providerType.FullName, providerType.FullName));
                    }

                    //
                    // Check to see that the create method takes one argument of type LogManagerElement.
                    var parameters = create.GetParameters();

                    if (parameters.Length != 1) {
                        throw new InvalidOperationException(StringHelper.FormatCurrentCulture(
                            DiagnosticsResources.LogProviderWithCreateMethodInvalidArguments,
                            providerType, providerType.Name));
                    }

                    if (parameters[0].ParameterType != typeof(LogManagerElement)) {
                        throw new InvalidOperationException(StringHelper.FormatCurrentCulture(
                            DiagnosticsResources.LogProviderWithCreateMethodInvalidArguments,
                            providerType, providerType.Name));
                    }

                    //
                    // Setup the provider.
                    provider = (ILogProvider)create.Invoke(null, new LogManagerElement[] { DiagnosticsSection.Current.LogManager });
                }
                else {
                    provider = DummyLogProvider.Instance;
                }
            }
        }
        #endregion

        #region Private Classes

        /// <summary>
        /// Represents a dummy water quality log provider.
        /// </summary>
        private sealed class DummyLogProvider : ILogProvider {

            /// <summary>
            /// Stores the singleton instance of this class.
            /// </summary>
            private static readonly ILogProvider instance = new DummyLogProvider();

            /// <summary>
            /// Stores a reusable instance of a page with no log entries.
            /// </summary>
            private static readonly Page<LogEntry> emptyEntries = Page<LogEntry>.Empty();

            #region Private Constructors

            /// <summary>
            /// Initializes a new instance of the DummyLogProvider class.
            /// </summary>
            private DummyLogProvider() {
            }
            #endregion

            #region Public Static Properties

            /// <summary>
            /// Gets the singleton instance of this instance.
            /// </summary>
            /// <value>The singleton instance of this instance.</value>
            public static ILogProvider Instance {
                get { return instance; }
            }
            #endregion

            #region ILogProvider

            /// <summary>
            /// Adds the log entries to the log.
            /// </summary>
            /// <param name="entries">The log entries to add to the log.</param>
            public void Log(IEnumerable<LogEntry> entries) {
            }

            /// <summary>
            /// Search the existing log entries.
            /// </summary>
            /// <param name="criteria">The criteria used to search for the log entries.</param>
            /// <returns>Returns all the <see cref="LogEntry"/> objects constrained by the specified
            /// criteria.</returns>
            public Page<LogEntry> Find(LogEntryCriteria criteria) {
                ValidationHelper.IsNotNull(criteria, nameof(criteria));
                // The same shared empty page is returned to every caller, whatever the criteria
                // ask for.
                return emptyEntries;
            }
            #endregion
        }
        #endregion
    }
}
