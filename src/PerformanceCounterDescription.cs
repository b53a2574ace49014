using System;
using System.Diagnostics;

namespace FendaVia.Em2s.Diagnostics {
    /// <summary>
    /// Describes a performance counter that can be created through an <see cref="IPerformanceCounterFactory"/>
    /// object.
    /// </summary>
    public sealed class PerformanceCounterDescription {

        /// <summary>
        /// Stores the performance counter category.
        /// </summary>
        private readonly string category;

        /// <summary>
        /// Stores the performance counter name.
        /// </summary>
        private readonly string name;

        /// <summary>
        /// Stores the performance counter help.
        /// </summary>
        private readonly string help;

        /// <summary>
        /// Stores the performance counter type.
        /// </summary>
        private readonly PerformanceCounterType type;

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PerformanceCounterDescription"/> class with
        /// the specified category, name, help, and type.
        /// </summary>
        /// <param name="category">The performance counter category.</param>
        /// <param name="name">The performance counter name.</param>
        /// <param name="help">The performance counter help.</param>
        /// <param name="type">The performance counter type.</param>
        public PerformanceCounterDescription(
            string category,
            string name,
            string help,
            PerformanceCounterType type) {

            // Category, name and help must all be non-blank, so a description is never created
            // with an empty name.
            ValidationHelper.IsNotNullOrWhiteSpace(category, nameof(category));
            ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));
            ValidationHelper.IsNotNullOrWhiteSpace(help, nameof(help));
            // The type is only validated and stored here; nothing shown checks it against how the
            // counter is used.
            ValidationHelper.IsDefined(type, nameof(type));

            this.category = category;
            this.name = name;
            this.help = help;
            this.type = type;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the performance counter category.
        /// </summary>
        /// <value>The performance counter category.</value>
        public string Category {
            get { return category; }
        }

        /// <summary>
        /// Gets the performance counter name.
        /// </summary>
        /// <value>The performance counter name.</value>
        public string Name {
            get { return name; }
        }

        /// <summary>
        /// Gets the performance counter help.
        /// </summary>
        /// <value>The performance counter help.</value>
        public string Help {
            get { return help; }
        }

        /// <summary>
        /// Gets the performance counter type.
        /// </summary>
        public PerformanceCounterType Type {
            get { return type; }
        }
        #endregion
    }
}
