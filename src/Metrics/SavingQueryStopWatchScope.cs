/*
 * Times one saving query as a disposable scope. Construction bumps the saving count and starts a
 * stopwatch, and Dispose adds the elapsed milliseconds to the saving total and then recomputes the
 * saving average.
 */
using System.Diagnostics;
using System;
using FendaVia.Em2s.Data.Sql;

namespace FendaVia.Em2s.Diagnostics.Metrics
{
    public class SavingQueryStopWatchScope : IDisposable
    {
        private readonly SqlTimeSeriesPerformanceInstrumentation sqlTimeSeriesPerformanceInstrumentation;

        private Stopwatch stopwatch;

        public SavingQueryStopWatchScope(SqlTimeSeriesPerformanceInstrumentation sqlTimeSeriesPerformanceInstrumentation)
        {
            ValidationHelper.IsNotNull(sqlTimeSeriesPerformanceInstrumentation, nameof(sqlTimeSeriesPerformanceInstrumentation));
            this.sqlTimeSeriesPerformanceInstrumentation = sqlTimeSeriesPerformanceInstrumentation;

            this.stopwatch = Stopwatch.StartNew();
            this.sqlTimeSeriesPerformanceInstrumentation?.RecordSavingQuery();
        }

        public void Dispose()
        {
            // Clearing the stopwatch after the first pass turns any later Dispose into a no-op, so
            // one query is never timed twice.
            if (stopwatch != null)
            {
                this.stopwatch.Stop();
                this.sqlTimeSeriesPerformanceInstrumentation?.RecordSavingQueryTotalTime(this.stopwatch.ElapsedMilliseconds);
                // This must follow the total update, or the average would miss this query's
                // duration.
                this.sqlTimeSeriesPerformanceInstrumentation?.RecordSavingQueryAverageTime();

                stopwatch = null;
            }
        }
    }
}
