using System;

namespace FendaVia.Em2s.Diagnostics {
    /// <summary>
    /// Represents a dummy performance counter used when no performance counter factory is registered.
    /// </summary>
    public sealed class DummyPerformanceCounter : IPerformanceCounter {

        /// <summary>
        /// Stores the description of the counter.
        /// </summary>
        private readonly PerformanceCounterDescription description;

        /// <summary>
        /// Indicates whether this performance counter has been disposed.
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Stores the raw value of this performance counter.
        /// </summary>
        private long rawValue;

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DummyPerformanceCounter"/> class with the
        /// specified description.
        /// </summary>
        /// <param name="description">The description.</param>
        public DummyPerformanceCounter(PerformanceCounterDescription description) {
            // This counter is handed out when no factory is registered, so its name must still
            // resolve without any real counter behind it.
            ValidationHelper.IsNotNull(description, nameof(description));

            this.description = description;
        }
        #endregion

        #region IPerformanceCounter Members

        /// <summary>
        /// Gets the name of this <see cref="DummyPerformanceCounter"/>.
        /// </summary>
        /// <value>The name of the current <see cref="DummyPerformanceCounter"/>.</value>
        public string Name {
            get {
                // Every member except Dispose throws ObjectDisposedException once disposed, which
                // matches how a real counter behaves after disposal.
                CheckObjectState();
                return description.Name;
            }
        }

        /// <summary>
        /// Gets or sets the raw, uncalculated value of this <see cref="DummyPerformanceCounter"/>.
        /// </summary>
        /// <value>The raw, uncalculated value of the current <see cref="DummyPerformanceCounter"/>.</value>
        public long RawValue {
            get {
                CheckObjectState();
                return rawValue;
            }
            set {
                CheckObjectState();
                // The value is kept only in memory and is lost with the instance. Increments
                // through the extensions still work because they read and then write this field.
                rawValue = value;
            }
        }

        /// <summary>
        /// Releases any resources allocated by this performance counter.
        /// </summary>
        public void Dispose() {
            // Dispose can be called any number of times. It only sets the flag, so every later
            // call is harmless.
            isDisposed = true;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Throws an exception if the current instance has been disposed and is no longer valid.
        /// </summary>
        private void CheckObjectState() {
            if (isDisposed) {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }
        #endregion
    }
}
