namespace FendaVia.Em2s.Diagnostics {
    /// <summary>
    /// Represents the extensions for the <see cref="IPerformanceCounter"/> interface.
    /// </summary>
    public static class PerformanceCounterExtensions {

        /// <summary>
        /// Increments the performance counter by one.
        /// </summary>
        /// <param name="counter">The performance counter to increment.</param>
        public static void Increment(this IPerformanceCounter counter) {
            ValidationHelper.IsNotNull(counter, nameof(counter));
            counter.IncrementBy(1L);
        }

        /// <summary>
        /// Increments the performance counter by the specified value.
        /// </summary>
        /// <param name="counter">The performance counter to increment.</param>
        /// <param name="value">The value to increment the counter by.</param>
        public static void IncrementBy(this IPerformanceCounter counter, long value) {
            ValidationHelper.IsNotNull(counter, nameof(counter));
            // This is a read followed by a write, not an atomic add. Concurrent increments can be
            // lost, and on an average counter each call also advances the base once.
            counter.RawValue += value;
        }

        /// <summary>
        /// Decrements the performance counter by one.
        /// </summary>
        /// <param name="counter">The performance counter to decrement.</param>
        public static void Decrement(this IPerformanceCounter counter) {
            ValidationHelper.IsNotNull(counter, nameof(counter));
            counter.DecrementBy(1L);
        }

        /// <summary>
        /// Decrements the performance counter by the specified value.
        /// </summary>
        /// <param name="counter">The performance counter to decrement.</param>
        /// <param name="value">The value to decrement the counter by.</param>
        public static void DecrementBy(this IPerformanceCounter counter, long value) {
            ValidationHelper.IsNotNull(counter, nameof(counter));
            // Values may go below zero, because nothing checks the lower bound.
            counter.RawValue -= value;
        }

        /// <summary>
        /// Resets the performance counter.
        /// </summary>
        /// <param name="counter">The performance counter to reset.</param>
        public static void Reset(this IPerformanceCounter counter) {
            ValidationHelper.IsNotNull(counter, nameof(counter));
            // On an average counter, resetting also counts as one sample on the base.
            counter.RawValue = 0L;
        }
    }
}
