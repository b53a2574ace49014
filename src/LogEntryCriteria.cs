using System;
using System.Diagnostics.Contracts;

namespace FendaVia.Em2s.Diagnostics {
    /// <summary>
    /// Represents the criteria used to search for <see cref="LogEntry"/> objects.
    /// </summary>
    public sealed class LogEntryCriteria {
        private int? maxResults;
        private int startResults;

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LogEntryCriteria"/> class.
        /// </summary>
        public LogEntryCriteria() {
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the criteria for the name of the application that the log entry is associated with.
        /// </summary>
        /// <value>The criteria for the name of the application that the log entry is associated with.</value>
        public StringCriteria Application { get; set; }

        /// <summary>
        /// Gets or sets the criteria for the source that the log entry originated from.
        /// </summary>
        /// <value>The criteria for the source that the log entry originated from.</value>
        public StringCriteria Source { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of results to return.
        /// </summary>
        /// <value>The maximum number of results to return.</value>
        public int? MaxResults {
            get {
                return maxResults;
            }
            set {
                // Null means no limit. Zero and negative values are rejected, so a limit always
                // asks for at least one result.
                ContractReboot.Requires<ArgumentException>(!value.HasValue || value.Value > 0, null);
                maxResults = value;
            }
        }

        /// <summary>
        /// Gets or sets the starting offset of the results to return.
        /// </summary>
        /// <value>The starting offset of the results to return.</value>
        public int StartResults {
            get {
                return startResults;
            }
            set {
                // The offset counts from zero, so 0 means the first result. Negative offsets are
                // rejected.
                ValidationHelper.IsGreaterOrEqualThan(value, 0, null);
                startResults = value;
            }
        }
        #endregion
    }
}
