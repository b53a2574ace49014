namespace FendaVia.Em2s.Diagnostics {
    /// <summary>
    /// Represents an <see cref="IPerformanceCounter"/> that calculates the average of the
    /// performance counter value since the last sample.
    /// </summary>
    public sealed class AveragePerformanceCounter : IPerformanceCounter {

        /// <summary>
        /// Stores the performance counter.
        /// </summary>
        private readonly IPerformanceCounter performanceCounter;

        /// <summary>
        /// Stores the performance counter base.
        /// </summary>
        private readonly IPerformanceCounter performanceCounterBase;

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AveragePerformanceCounter"/> class with the
        /// specified performance counter and performance counter base.
        /// </summary>
        /// <param name="performanceCounter">The performance counter.</param>
        /// <param name="performanceCounterBase">The performance counter base.</param>
        public AveragePerformanceCounter(
            IPerformanceCounter performanceCounter,
            IPerformanceCounter performanceCounterBase) {

            // Both counters are required because every raw value written here also advances the
            // base, so a missing base would fail only on the first write instead of at
            // construction.
            ValidationHelper.IsNotNull(performanceCounter, nameof(performanceCounter));
            ValidationHelper.IsNotNull(performanceCounterBase, nameof(performanceCounterBase));

            this.performanceCounter = performanceCounter;
            this.performanceCounterBase = performanceCounterBase;
        }
        #endregion

        #region IPerformanceCounter Members

        /// <summary>
        /// Gets the name of this <see cref="AveragePerformanceCounter"/>.
        /// </summary>
        /// <value>The name of the current <see cref="AveragePerformanceCounter"/>.</value>
        public string Name {
            get {
                // The name comes only from the main counter; the base counter's name is never
                // shown.
                return performanceCounter.Name;
            }
        }

        /// <summary>
        /// Gets or sets the raw, uncalculated value of this <see cref="AveragePerformanceCounter"/>.
        /// </summary>
        /// <value>The raw, uncalculated value of the current <see cref="AveragePerformanceCounter"/>.</value>
        public long RawValue {
            get {
                return performanceCounter.RawValue;
            }
            set {
                // The base counts samples and the counter holds the running total. For example,
                // writing 30 and then 50 leaves the base at 2, so the shown average depends on one
                // base step per write.
                performanceCounter.RawValue = value;
                // Only the setter moves the base, so reading RawValue never changes the sample
                // count.
                performanceCounterBase.RawValue++;
            }
        }

        /// <summary>
        /// Releases any resources allocated by this performance counter.
        /// </summary>
        public void Dispose() {
        }
        #endregion
    }
}
