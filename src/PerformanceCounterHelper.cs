using System;
using System.Collections.Generic;
using System.Text;

namespace FendaVia.Em2s.Diagnostics {
    /// <summary>
    /// Represents a helper class that provides helper methods related to the
    /// the implementations of the diagnostic infrastructure.
    /// </summary>
    public static class PerformanceCounterHelper {

        /// <summary>
        /// Stores a list of characters that are mapped to other characters when
        /// formating performance counter instnace names.
        /// </summary>
        private static readonly IDictionary<char, char> MappedCharacters =
            new Dictionary<char, char>(5) {
                { '(', '[' },
                { ')', ']' },
                { '#', '_' },
                { '\\', '_' },
                { '/', '_' }
            };

        #region Public Static Methods

        /// <summary>
        /// Formats the specified name for a performance counter instance.
        /// </summary>
        /// <param name="name">The performance counter instance name to format.</param>
        /// <returns>Returns the specified performance counter instance name
        /// formatted for a performance counter instance.</returns>
        public static string FormatInstanceName(string name) {
            // A blank name is refused, so the result always has at least one non-whitespace
            // character.
            ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

            var sb = new StringBuilder();

            for (int i = 0; i < name.Length; i++) {
                char mapChar;
                // Each character is mapped on its own. For example, "a(b)/c#1" becomes "a[b]_c_1",
                // and all other characters pass through unchanged.
                if (MappedCharacters.TryGetValue(name[i], out mapChar)) {
                    sb.Append(mapChar);
                }
                else {
                    sb.Append(name[i]);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Creates an <see cref="IPerformanceCounter"/> for the current application.
        /// </summary>
        /// <param name="application">The application that is used to lookup the
        /// <see cref="IPerformanceCounterFactory"/> to create the performance counter.</param>
        /// <param name="description">The description of the performance counter to create.</param>
        /// <returns>Returns an <see cref="IPerformanceCounter"/> for the current application.</returns>
        public static IPerformanceCounter Create(
            IApplication application,
            PerformanceCounterDescription description) {

            ValidationHelper.IsNotNull(application, nameof(application));
            var factory = application.TryGetService<IPerformanceCounterFactory>();

            if (factory == null) {
                // When no factory is registered, a counter that lives only in memory is returned
                // instead of null. Callers can then update it without checking.
                return new DummyPerformanceCounter(description);
            }
            else {
                return factory.Create(description);
            }
        }

        /// <summary>
        /// Creates an <see cref="IPerformanceCounter"/> for the specified site application.
        /// </summary>
        /// <param name="application">The application that is used to lookup the
        /// <see cref="IPerformanceCounterFactory"/> to create the performance counter.</param>
        /// <param name="description">The description of the performance counter to create.</param>
        /// <param name="site">The site associated with the application that the performance
        /// counter will be used in.</param>
        /// <returns>Returns an <see cref="IPerformanceCounter"/> for the specified
        /// site application.</returns>
        public static IPerformanceCounter Create(
            IApplication application,
            PerformanceCounterDescription description,
            SiteApplication site) {

            ValidationHelper.IsNotNull(application, nameof(application));
            ValidationHelper.IsNotNull(site, nameof(site));
            // These checks run even when no factory is registered, so a new site is refused either
            // way.
            ValidationHelper.IsFalse<ArgumentException>(site.IsNew, nameof(site.IsNew));

            var factory = application.TryGetService<IPerformanceCounterFactory>();

            if (factory == null) {
                return new DummyPerformanceCounter(description);
            }
            else {
                return factory.Create(description, site);
            }
        }
        #endregion
    }
}
