/*
 * Checks that a SqlDatabaseTraceListener added to the global Trace listeners writes each trace
 * call as a row that a SqlDatabaseLogProvider over the same database reads back, and that a write
 * without an eventSource attribute throws.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Xunit;

namespace FendaVia.Em2s.Diagnostics.Tests;

public class SqlDatabaseTraceListenerTests
{
    [Fact]
    public void Trace_UnderAutoFlush_LandsAsRowsAtOnce()
    {
        string connectionString = TestDatabase.Create();
        var listener = new SqlDatabaseTraceListener(connectionString) { Name = "Sql" };
        listener.Attributes["provider"] = "SqlServerStandIn";
        listener.Attributes["eventSource"] = "Tests";
        listener.Attributes["application"] = "Traced";
        Trace.Listeners.Add(listener);
        // With AutoFlush on, Trace flushes its listeners after each write, so the rows are already
        // stored when Find queries the database.
        Trace.AutoFlush = true;
        try
        {
            Trace.TraceInformation("Information.");
            Trace.TraceError("Error {0}.", 1);
            Trace.WriteLine("Line.");
        }
        finally
        {
            // Trace.Listeners and AutoFlush are process-wide, so they are restored in finally to
            // keep them from leaking into other tests.
            Trace.AutoFlush = false;
            Trace.Listeners.Remove(listener);
        }

        Page<LogEntry> page = new SqlDatabaseLogProvider(TestDatabase.Factory, connectionString, "Tests").Find(new LogEntryCriteria { Application = new StringCriteria("Traced") });
        string host = AppDomain.CurrentDomain.FriendlyName;
        // TraceInformation and TraceError report the host's friendly name as the source, while a
        // plain WriteLine is recorded under the listener's Name as Information.
        Assert.Equal(
            new[] { (host, TraceEventType.Information, "Information."), (host, TraceEventType.Error, "Error 1."), ("Sql", TraceEventType.Information, "Line.") },
            page.Items.Select(e => (e.Source, e.Type, e.Message)));
    }

    [Fact]
    public void Trace_WithoutEventSource_Throws()
    {
        var listener = new SqlDatabaseTraceListener(TestDatabase.Create()) { Name = "Sql" };

        var exception = Assert.Throws<InvalidOperationException>(() => listener.WriteLine("Lost."));

        Assert.StartsWith("The 'eventSource' attribute", exception.Message);
    }
}
