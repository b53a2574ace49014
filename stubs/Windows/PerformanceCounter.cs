// Stand-in for the Windows performance counters (System.Diagnostics.PerformanceCounter), which
// throw PlatformNotSupportedException off Windows. Categories and counters live in this process:
// PerformanceCounterCategory.Create installs them, and counters of one category, counter and
// instance share one value, as Windows shares it between readers.
using System.Collections.Generic;
using System.Threading;

namespace System.Diagnostics;

/// <summary>
/// The types of counter that the library and its tests use.
/// </summary>
public enum PerformanceCounterType
{
    /// <summary>A count of items.</summary>
    NumberOfItems64,

    /// <summary>The time an operation takes, as the inverse of the time it is not running.</summary>
    TimerInverse,
}

/// <summary>
/// Whether a category holds one instance or several.
/// </summary>
public enum PerformanceCounterCategoryType
{
    /// <summary>Several instances.</summary>
    MultiInstance = 1,
}

/// <summary>
/// A category of performance counters installed in this process.
/// </summary>
public sealed class PerformanceCounterCategory
{
    private static readonly Dictionary<string, HashSet<string>> Categories = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

    private PerformanceCounterCategory()
    {
    }

    /// <summary>
    /// Installs a category with one counter.
    /// </summary>
    /// <param name="categoryName">The name of the category.</param>
    /// <param name="categoryHelp">The help of the category.</param>
    /// <param name="categoryType">Whether the category holds one instance or several.</param>
    /// <param name="counterName">The name of the counter.</param>
    /// <param name="counterHelp">The help of the counter.</param>
    /// <returns>The category.</returns>
    public static PerformanceCounterCategory Create(string categoryName, string categoryHelp, PerformanceCounterCategoryType categoryType, string counterName, string counterHelp)
    {
        lock (Categories)
        {
            if (Categories.ContainsKey(categoryName))
            {
                throw new InvalidOperationException("The category '" + categoryName + "' is already installed.");
            }

            Categories.Add(categoryName, new HashSet<string>(StringComparer.OrdinalIgnoreCase) { counterName });
        }

        return new PerformanceCounterCategory();
    }

    /// <summary>
    /// Gets a value indicating whether the category is installed.
    /// </summary>
    /// <param name="categoryName">The name of the category.</param>
    /// <returns>true when it is installed; otherwise, false.</returns>
    public static bool Exists(string categoryName)
    {
        lock (Categories)
        {
            return Categories.ContainsKey(categoryName);
        }
    }

    /// <summary>
    /// Gets a value indicating whether the counter is installed in the category.
    /// </summary>
    /// <param name="counterName">The name of the counter.</param>
    /// <param name="categoryName">The name of the category.</param>
    /// <returns>true when it is installed; otherwise, false.</returns>
    public static bool CounterExists(string counterName, string categoryName)
    {
        lock (Categories)
        {
            if (!Categories.TryGetValue(categoryName, out HashSet<string> counters))
            {
                throw new InvalidOperationException("The category '" + categoryName + "' is not installed.");
            }

            return counters.Contains(counterName);
        }
    }
}

/// <summary>
/// An instance of an installed performance counter.
/// </summary>
public sealed class PerformanceCounter : IDisposable
{
    private static readonly Dictionary<string, long[]> Values = new Dictionary<string, long[]>(StringComparer.OrdinalIgnoreCase);

    private readonly bool readOnly;
    private readonly long[] value;

    /// <summary>
    /// Initializes a new instance of the <see cref="PerformanceCounter" /> class.
    /// </summary>
    /// <param name="categoryName">The name of the category.</param>
    /// <param name="counterName">The name of the counter.</param>
    /// <param name="instanceName">The name of the instance.</param>
    /// <param name="readOnly">true to refuse writes; otherwise, false.</param>
    public PerformanceCounter(string categoryName, string counterName, string instanceName, bool readOnly)
    {
        if (!PerformanceCounterCategory.CounterExists(counterName, categoryName))
        {
            throw new InvalidOperationException("The counter '" + counterName + "' is not installed in the category '" + categoryName + "'.");
        }

        this.CounterName = counterName;
        this.readOnly = readOnly;

        lock (Values)
        {
            string key = categoryName + "\\" + counterName + "\\" + instanceName;
            if (!Values.TryGetValue(key, out this.value))
            {
                this.value = new long[1];
                Values.Add(key, this.value);
            }
        }
    }

    /// <summary>
    /// Gets the name of the counter.
    /// </summary>
    public string CounterName { get; }

    /// <summary>
    /// Gets or sets the raw value that the instance shares with every counter of it.
    /// </summary>
    public long RawValue
    {
        get
        {
            return Interlocked.Read(ref this.value[0]);
        }

        set
        {
            if (this.readOnly)
            {
                throw new InvalidOperationException("The counter '" + this.CounterName + "' is read-only.");
            }

            Interlocked.Exchange(ref this.value[0], value);
        }
    }

    /// <summary>
    /// Releases the counter; its value stays with its instance.
    /// </summary>
    public void Dispose()
    {
    }
}
