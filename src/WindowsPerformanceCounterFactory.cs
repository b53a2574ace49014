using System;
using System.ComponentModel;
using System.Diagnostics;

namespace FendaVia.Em2s.Diagnostics;

/// <summary>
/// Instantiates a <see cref="WindowsPerformanceCounter" />.
/// </summary>
public sealed class WindowsPerformanceCounterFactory : IPerformanceCounterFactory
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WindowsPerformanceCounterFactory" /> class.
    /// </summary>
    public WindowsPerformanceCounterFactory() { }

    /// <summary>
    /// Creates the specified performance counter.
    /// </summary>
    /// <param name="description">The performance counter description.</param>
    /// <param name="instanceName">The instance name of the counter.</param>
    /// <returns>A <see cref="Diagnostics.IPerformanceCounter" /> object.</returns>
    public IPerformanceCounter Create(PerformanceCounterDescription description, string instanceName)
    {
        ValidationHelper.IsNotNull(description, "description");
        ValidationHelper.IsNotNullOrWhiteSpace(instanceName, "instanceName");

        try
        {
            // A missing category falls back to a no-op counter, so callers never have to check
            // that the counter is installed.
            if (!PerformanceCounterCategory.Exists(description.Category))
            {
                return new DummyPerformanceCounter(description);
            }
        }
        catch (UnauthorizedAccessException)
        {
            // UnauthorizedAccessException is thrown if the current user doesn't have full control access in regedit for the HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\PerfProc\Performance registry key.
            return new DummyPerformanceCounter(description);
        }

        // This check is not inside the try block, so an UnauthorizedAccessException thrown here
        // reaches the caller.
        if (!PerformanceCounterCategory.CounterExists(description.Name, description.Category))
        {
            return new DummyPerformanceCounter(description);
        }

        // The final false opens the counter as writable, because RawValue is set through it.
        return new WindowsPerformanceCounter(new PerformanceCounter(description.Category, description.Name, instanceName, false));
    }

    /// <summary>
    /// Defines an object for tabular or hierarchical collection of Windows performance counter data.
    /// </summary>
    private sealed class WindowsPerformanceCounter : IPerformanceCounter
    {
        private PerformanceCounter windowsCounter;

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsPerformanceCounter" /> class using the specified <see cref="PerformanceCounter" />.
        /// </summary>
        /// <param name="windowsCounter">The performance counter to manage.</param>
        public WindowsPerformanceCounter(PerformanceCounter windowsCounter)
        {
            ValidationHelper.IsNotNull(windowsCounter, "windowsCounter");

            this.windowsCounter = windowsCounter;
        }

        /// <summary>
        /// Gets the counter name.
        /// </summary>
        public string Name
        {
            get
            {
                this.CheckObjectState();

                return this.windowsCounter.CounterName;
            }
        }

        /// <summary>
        /// Gets or sets the uninterpreted, "raw" value of the performance counter.
        /// </summary>
        public long RawValue
        {
            get
            {
                this.CheckObjectState();

                return this.windowsCounter.RawValue;
            }

            set
            {
                this.CheckObjectState();

                this.windowsCounter.RawValue = value;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            if (this.windowsCounter is not null)
            {
                this.windowsCounter.Dispose();
                this.windowsCounter = null;
            }
        }

        /// <summary>
        /// Dispose sets the counter to null, so use after Dispose throws ObjectDisposedException.
        /// </summary>
        private void CheckObjectState()
        {
            if (this.windowsCounter is null)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }
    }
}
