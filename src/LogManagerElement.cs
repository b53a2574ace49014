using System.Configuration;

namespace FendaVia.Em2s.Diagnostics {
    /// <summary>
    /// Represents the configuration element for the <see cref="LogManager"/> class.
    /// </summary>
    public sealed class LogManagerElement : ConfigurationElement {

        /// <summary>
        /// Represents the name of the SQL database log provider element.
        /// </summary>
        public const string SqlDatabaseLogProviderElementName = "sqlDatabaseLogProvider";

        /// <summary>
        /// Represents the name of the provider attribute for the element.
        /// </summary>
        private const string ProviderAttributeName = "provider";

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the LogManagerElement class.
        /// </summary>
        public LogManagerElement() {
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the log entry provider for the element.
        /// </summary>
        /// <value>The log entry provider for the element.</value>
        [ConfigurationProperty(ProviderAttributeName)]
        public string Provider {
            // If the attribute is missing, this holds the configuration system's default. The
            // manager treats null and whitespace alike as "no provider".
            get { return (string)base[ProviderAttributeName]; }
            set { base[ProviderAttributeName] = value; }
        }

        /// <summary>
        /// Gets the SQL database water quality log provider element.
        /// </summary>
        /// <value>The SQL database water quality log provider element.</value>
        [ConfigurationProperty(SqlDatabaseLogProviderElementName)]
        public SqlDatabaseLogProviderElement SqlDatabaseLogProvider {
            // A provider's Create method can read its settings from this child element.
            get { return (SqlDatabaseLogProviderElement)base[SqlDatabaseLogProviderElementName]; }
        }
        #endregion
    }
}
