using System.Configuration;

namespace FendaVia.Em2s.Diagnostics {
    /// <summary>
    /// Represents an FendaVia.Em2s.diagnostics configuration section.
    /// </summary>
    public sealed class DiagnosticsSection : ConfigurationSection {

        /// <summary>
        /// Represents the name of an FendaVia.Em2s.diagnostics section.
        /// </summary>
        public const string SectionName = "fendaVia.em2s.diagnostics";

        /// <summary>
        /// Represents the name of a logManager element in an FendaVia.Em2s.diagnostics section.
        /// </summary>
        public const string LogManagerElementName = "logManager";

        /// <summary>
        /// Used to synchronize access to <see cref="current"/>.
        /// </summary>
        private static readonly object currentLock = new object();

        /// <summary>
        /// Stores the current diagnostics section.
        /// </summary>
        private static DiagnosticsSection current;

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosticsSection"/> class.
        /// </summary>
        public DiagnosticsSection() {
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the current diagnostics section.
        /// </summary>
        /// <value>The current diagnostics section.</value>
        public static DiagnosticsSection Current {
            get {
                //
                // The current diagnostics section is lazy loaded to avoid loading the config section
                // if the application does not use it. Additionally, double check locking is used to
                // avoid locking the syncronization object on every get.
                if (current == null) {
                    // The second null check inside the lock stops two threads that both saw null
                    // from loading the section twice.
                    lock (currentLock) {
                        if (current == null) {
                            // The section is read once per process, so later changes to the
                            // configuration file are not picked up while it runs.
                            current = ConfigurationSettingsHelper.GetSection<DiagnosticsSection>(SectionName);
                        }
                    }
                }

                return current;
            }
        }

        /// <summary>
        /// Gets the child LogManager element.
        /// </summary>
        [ConfigurationProperty(LogManagerElementName)]
        public LogManagerElement LogManager {
            // Returns the element the configuration system built for the logManager child. The
            // provider logic then reads its Provider and SqlDatabaseLogProvider values.
            get { return (LogManagerElement)base[LogManagerElementName]; }
        }
        #endregion
    }
}
