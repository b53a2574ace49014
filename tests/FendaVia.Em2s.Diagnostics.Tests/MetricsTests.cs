/*
 * Times one instant, one interval and one saving query scope against a meter from a
 * dependency-injection IMeterFactory. A MeterListener then reads the meter's instruments to check
 * each kind's count, total and average.
 */
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.Threading;
using FendaVia.Em2s.Diagnostics.Metrics;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FendaVia.Em2s.Diagnostics.Tests;

public class MetricsTests
{
    [Fact]
    public void Scopes_RecordOneQueryEachOnceOnTheMeter()
    {
        using ServiceProvider services = new ServiceCollection().AddMetrics().BuildServiceProvider();
        IMeterFactory factory = services.GetRequiredService<IMeterFactory>();
        var instrumentation = new SqlTimeSeriesPerformanceInstrumentation(factory);

        var scopes = new System.IDisposable[]
        {
            new InstantQueryStopwatchScope(instrumentation),
            new IntervalQueryStopwatchScope(instrumentation),
            new SavingQueryStopWatchScope(instrumentation),
        };
        // The 20 ms sleep sets a floor under each total, which is checked to lie between 20 and
        // 10000.
        Thread.Sleep(20);
        foreach (var scope in scopes)
        {
            scope.Dispose();
            // Disposing twice must still record one query, as the count of 1 checks.
            scope.Dispose();
        }

        var values = new Dictionary<string, double>();
        using var listener = new MeterListener();
        listener.InstrumentPublished = (instrument, meterListener) =>
        {
            // Matching on Scope as well as on name keeps out same-named meters from other
            // factories.
            if (instrument.Meter.Name == SqlTimeSeriesPerformanceInstrumentation.MeterName && instrument.Meter.Scope == factory)
            {
                meterListener.EnableMeasurementEvents(instrument);
            }
        };
        listener.SetMeasurementEventCallback<long>((instrument, value, tags, state) => values[instrument.Name] = value);
        listener.SetMeasurementEventCallback<double>((instrument, value, tags, state) => values[instrument.Name] = value);
        listener.Start();
        // The listener starts after the scopes have finished, so values arrive only from
        // observable instruments when they are polled here.
        listener.RecordObservableInstruments();

        foreach (string kind in new[] { "instant", "interval", "saving" })
        {
            double total = values[$"em2s_sql_performance_{kind}_queries_total_time"];
            Assert.Equal(1, values[$"em2s_sql_performance_{kind}_queries_count"]);
            Assert.InRange(total, 20, 10000);
            // With one query, the average equals the total.
            Assert.Equal(total, values[$"em2s_sql_performance_{kind}_queries_average_time"]);
        }
    }
}
