/*
 * Publishes SQL time-series query metrics through System.Diagnostics.Metrics for three query
 * kinds: instant, interval and saving. For each kind it keeps a count, a summed duration and an
 * average in private fields. Callers update these fields through the Record methods, and
 * observable instruments on one meter read them whenever metrics are collected. Each query should
 * be counted first, then have its duration added, then have the average recomputed, which is the
 * order the stopwatch scopes follow for instant and saving queries.
 */
using System.Diagnostics.Metrics;
using System.Threading;

namespace FendaVia.Em2s.Diagnostics.Metrics
{
    public class SqlTimeSeriesPerformanceInstrumentation
    {
        public const string MeterName = "Em2s.Performance";

        public const string InstantQueriesCounterName = "em2s_sql_performance_instant_queries_count";
        public const string IntervalQueriesCounterName = "em2s_sql_performance_interval_queries_count";
        public const string SavingQueriesCounterName = "em2s_sql_performance_saving_queries_count";

        public const string InstantQueriesTotalTimeCounterName = "em2s_sql_performance_instant_queries_total_time";
        public const string IntervalQueriesTotalTimeCounterName = "em2s_sql_performance_interval_queries_total_time";
        public const string SavingQueriesTotalTimeCounterName = "em2s_sql_performance_saving_queries_total_time";

        public const string InstantAverageQueriesTimeGaugeName = "em2s_sql_performance_instant_queries_average_time";
        public const string IntervalAverageQueriesTimeGaugeName = "em2s_sql_performance_interval_queries_average_time";
        public const string SavingAverageQueriesTimeGaugeName = "em2s_sql_performance_saving_queries_average_time";


        /// <summary>
        /// Observable instruments hold no value of their own; each one reads its matching field
        /// below through a callback when a listener collects.
        /// </summary>
        private readonly ObservableCounter<long> instantQueriesCounter;
        private readonly ObservableCounter<long> intervalQueriesCounter;
        private readonly ObservableCounter<long> savingQueriesCounter;

        private readonly ObservableCounter<long> instantQueriesTotalTimeCounter;
        private readonly ObservableCounter<long> intervalQueriesTotalTimeCounter;
        private readonly ObservableCounter<long> savingQueriesTotalTimeCounter;

        private readonly ObservableGauge<double> instantAverageQueriesTimeGauge;
        private readonly ObservableGauge<double> intervalAverageQueriesTimeGauge;
        private readonly ObservableGauge<double> savingAverageQueriesTimeGauge;

        /// <summary>
        /// Running query counts, each raised by one per query through Interlocked.Increment.
        /// </summary>
        private long instantQueriesCount;
        private long intervalQueriesCount;
        private long savingQueriesCount;

        /// <summary>
        /// Summed durations; the scopes pass Stopwatch.ElapsedMilliseconds, so these hold
        /// milliseconds.
        /// </summary>
        private long instantQueriesTotalTimeCount;
        private long intervalQueriesTotalTimeCount;
        private long savingQueriesTotalTimeCount;

        /// <summary>
        /// The last computed average for each kind, replaced whole by the matching average method.
        /// </summary>
        private double instantQueriesAverageTime;
        private double intervalQueriesAverageTime;
        private double savingQueriesAverageTime;

        /// <summary>
        /// Creates one meter named MeterName and registers nine instruments on it: three counts,
        /// three total times and three average gauges. Each callback returns the current field
        /// value, so a collection reports whatever has been recorded up to that moment.
        /// </summary>
        public SqlTimeSeriesPerformanceInstrumentation(IMeterFactory meterFactory)
        {
            var meter = meterFactory.Create(MeterName);
            this.instantQueriesCounter = meter.CreateObservableCounter(InstantQueriesCounterName,
                () =>
                {
                    return this.instantQueriesCount;
                });

            this.intervalQueriesCounter = meter.CreateObservableCounter(IntervalQueriesCounterName,
                () =>
                {
                    return this.intervalQueriesCount;
                });

            this.savingQueriesCounter = meter.CreateObservableCounter(SavingQueriesCounterName,
                () =>
                {
                    return this.savingQueriesCount;
                });

            this.instantQueriesTotalTimeCounter = meter.CreateObservableCounter(InstantQueriesTotalTimeCounterName, () =>
            {
                return this.instantQueriesTotalTimeCount;
            });

            this.intervalQueriesTotalTimeCounter = meter.CreateObservableCounter(IntervalQueriesTotalTimeCounterName, () =>
            {
                return this.intervalQueriesTotalTimeCount;
            });

            this.savingQueriesTotalTimeCounter = meter.CreateObservableCounter(SavingQueriesTotalTimeCounterName, () =>
            {
                return this.savingQueriesTotalTimeCount;
            });

            this.instantAverageQueriesTimeGauge = meter.CreateObservableGauge(InstantAverageQueriesTimeGaugeName, () =>
            {
                return this.instantQueriesAverageTime;
            });

            this.intervalAverageQueriesTimeGauge = meter.CreateObservableGauge(IntervalAverageQueriesTimeGaugeName, () =>
            {
                return this.intervalQueriesAverageTime;
            });

            this.savingAverageQueriesTimeGauge = meter.CreateObservableGauge(SavingAverageQueriesTimeGaugeName, () =>
            {
                return this.savingQueriesAverageTime;
            });
        }

        /// <summary>
        /// Called once per query when a scope starts; Interlocked keeps concurrent increments from
        /// being lost.
        /// </summary>
        public void RecordInstantQuery()
        {
            Interlocked.Increment(ref this.instantQueriesCount);
        }

        /// <summary>
        /// Interval queries follow the same count, total and average order, which a caller keeps by
        /// calling the three interval methods in turn.
        /// </summary>
        public void RecordIntervalQuery()
        {
            Interlocked.Increment(ref this.intervalQueriesCount);
        }

        public void RecordSavingQuery()
        {
            Interlocked.Increment(ref this.savingQueriesCount);
        }

        /// <summary>
        /// Adds the duration exactly as given, with no unit conversion, atomically against
        /// concurrent callers.
        /// </summary>
        public void RecordInstantQueryTotalTime(long value)
        {
            Interlocked.Add(ref this.instantQueriesTotalTimeCount, value);
        }

        public void RecordIntervalQueryTotalTime(long value)
        {
            Interlocked.Add(ref this.intervalQueriesTotalTimeCount, value);
        }

        public void RecordSavingQueryTotalTime(long value)
        {
            Interlocked.Add(ref this.savingQueriesTotalTimeCount, value);
        }

        /// <summary>
        /// Divides the total by the count as doubles: a total of 250 ms over 4 queries stores 62.5.
        /// With a count of zero, floating-point division yields NaN or infinity rather than
        /// throwing. Interlocked.Exchange writes the double in one step, so the gauge callback
        /// never sees a half-written value.
        /// </summary>
        public void RecordInstantQueryAverageTime()
        {
            Interlocked.Exchange(ref this.instantQueriesAverageTime, (double)this.instantQueriesTotalTimeCount / this.instantQueriesCount);
        }

        /// <summary>
        /// Same computation for interval queries, using the interval total and count.
        /// </summary>
        public void RecordIntervalQueryAverageTime()
        {
            Interlocked.Exchange(ref this.intervalQueriesAverageTime, (double)this.intervalQueriesTotalTimeCount / this.intervalQueriesCount);
        }

        /// <summary>
        /// Same computation for saving queries; for example, 90 ms over 3 saves stores 30.
        /// </summary>
        public void RecordSavingQueryAverageTime()
        {
            Interlocked.Exchange(ref this.savingQueriesAverageTime, (double)this.savingQueriesTotalTimeCount / this.savingQueriesCount);
        }
    }
}
