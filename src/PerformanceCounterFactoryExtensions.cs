using System;

namespace FendaVia.Em2s.Diagnostics {
    /// <summary>
    /// Represents the extensions for the <see cref="IPerformanceCounterFactory"/> interface.
    /// </summary>
    public static class PerformanceCounterFactoryExtensions {

        /// <summary>
        /// Creates an <see cref="IPerformanceCounter"/> for the current application.
        /// </summary>
        /// <param name="factory">The factory used to create the performance counter.</param>
        /// <param name="description">The description of the performance counter to create.</param>
        /// <returns>Returns an <see cref="IPerformanceCounter"/> for the current application.</returns>
        public static IPerformanceCounter Create(
            this IPerformanceCounterFactory factory,
            PerformanceCounterDescription description) {

            ValidationHelper.IsNotNull(factory, nameof(factory));
            ValidationHelper.IsNotNull(description, nameof(description));

            // The AppDomain friendly name becomes the counter instance name, so all counters in
            // one process share that instance.
            return factory.Create(description, AppDomain.CurrentDomain.FriendlyName);
        }

        /// <summary>
        /// Creates an <see cref="IPerformanceCounter"/> for the specified site application.
        /// </summary>
        /// <param name="factory">The factory used to create the performance counter.</param>
        /// <param name="description">The description of the performance counter to create.</param>
        /// <param name="site">The site associated with the application that the performance
        /// counter will be used in.</param>
        /// <returns>Returns an <see cref="IPerformanceCounter"/> for the specified
        /// <see cref="SiteApplication"/>.</returns>
        public static IPerformanceCounter Create(
            this IPerformanceCounterFactory factory,
            PerformanceCounterDescription description,
            SiteApplication site) {

            ValidationHelper.IsNotNull(factory, nameof(factory));
            ValidationHelper.IsNotNull(description, nameof(description));
            ValidationHelper.IsNotNull(site, nameof(site));
            // Sites that have not been saved yet are refused, so instance names are only built for
            // sites that already exist.
            ValidationHelper.IsFalse<ArgumentException>(site.IsNew, nameof(site.IsNew));

            return factory.Create(description, GetInstanceNameForSiteApplication(site));
        }

        /// <summary>
        /// Gets the performance counter instance name for the specified site
        /// application.
        /// </summary>
        /// <param name="site">The site associated with the application that the
        /// performance counter will be used in.</param>
        /// <returns>Returns the performance counter instance name for the specified
        /// <see cref="SiteApplication"/>.</returns>
        private static string GetInstanceNameForSiteApplication(SiteApplication site) {
            // The instance name is "<domain name> - <site name>". For example, "App" and "Main"
            // give "App - Main". It is not passed through FormatInstanceName here.
            return StringHelper.FormatCurrentCulture(
                "{0} - {1}",
                AppDomain.CurrentDomain.FriendlyName,
                site.Name);
        }
    }
}
