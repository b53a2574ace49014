using System;
using System.Diagnostics;

namespace FendaVia.Em2s.Diagnostics {
    /// <summary>
    /// Represents a scope that is used to time a given block of code using a performance
    /// counter. The performance counter should be in <see cref="PerformanceCounterType.TimerInverse"/>
    /// format.
    /// </summary>
    public sealed class PerformanceCounterStopwatchScope : IDisposable {

        /// <summary>
        /// Stores the performance counter.
        /// </summary>
        private readonly IPerformanceCounter performanceCounter;

        /// <summary>
        /// Stores the stopwatch.
        /// </summary>
        private Stopwatch stopwatch;

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PerformanceCounterStopwatchScope"/> class with
        /// the specified performance counter.
        /// </summary>
        /// <param name="performanceCounter">The performance counter.</param>
        public PerformanceCounterStopwatchScope(IPerformanceCounter performanceCounter) {
            ValidationHelper.IsNotNull(performanceCounter, nameof(performanceCounter));

            this.performanceCounter = performanceCounter;
            // Timing starts at construction, so the measured span runs from creation to the first
            // Dispose.
            stopwatch = Stopwatch.StartNew();
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases any resources allocated by this stopwatch scope.
        /// </summary>
        public void Dispose() {
            //
            // This is needed to prevent the performance counter from being incremented multiple times
            // if the consumer calls dispose multiple times.
            if (stopwatch != null) {
                stopwatch.Stop();
                // The counter is raised by elapsed Stopwatch ticks, not TimeSpan ticks. Their
                // length depends on Stopwatch.Frequency.
                performanceCounter.IncrementBy(stopwatch.ElapsedTicks);
                stopwatch = null;
            }
        }
        #endregion
    }
}
