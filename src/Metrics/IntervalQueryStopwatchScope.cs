using System;
using System.Diagnostics;

namespace FendaVia.Em2s.Diagnostics.Metrics;

/// <summary>
/// Scope for recording the duration of an interval query.
/// </summary>
public class IntervalQueryStopwatchScope : IDisposable
{
    private readonly SqlTimeSeriesPerformanceInstrumentation sqlTimeSeriesPerformanceInstrumentation;
    private Stopwatch stopwatch;

    /// <summary>
    /// Initializes a new instance of the <see cref="IntervalQueryStopwatchScope" /> class.
    /// </summary>
    /// <param name="sqlTimeSeriesPerformanceInstrumentation">The SQL time series instrumentation.</param>
    public IntervalQueryStopwatchScope(SqlTimeSeriesPerformanceInstrumentation sqlTimeSeriesPerformanceInstrumentation)
    {
        ValidationHelper.IsNotNull(sqlTimeSeriesPerformanceInstrumentation, "sqlTimeSeriesPerformanceInstrumentation");

        this.sqlTimeSeriesPerformanceInstrumentation = sqlTimeSeriesPerformanceInstrumentation;

        // The stopwatch starts before the query is counted, so the count is recorded even if the
        // query throws later.
        this.stopwatch = Stopwatch.StartNew();

        this.sqlTimeSeriesPerformanceInstrumentation?.RecordIntervalQuery();
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
        // Clearing the stopwatch makes a second Dispose do nothing, so the time is recorded only
        // once.
        if (this.stopwatch is not null)
        {
            this.stopwatch.Stop();

            this.sqlTimeSeriesPerformanceInstrumentation?.RecordIntervalQueryTotalTime(this.stopwatch.ElapsedMilliseconds);

            // The average is recorded only after the total, so it includes this query's time.
            this.sqlTimeSeriesPerformanceInstrumentation?.RecordIntervalQueryAverageTime();

            this.stopwatch = null;
        }
    }
}
