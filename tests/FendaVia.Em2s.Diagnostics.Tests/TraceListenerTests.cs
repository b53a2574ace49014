/*
 * Checks that LogManagerTraceListener turns TraceSource events, trace data and direct lines into
 * entries in the provider registered with LogManager. Each entry carries the application attribute
 * and the current principal's name, falling back to the process name and an empty user when these
 * are absent.
 */
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using Xunit;

namespace FendaVia.Em2s.Diagnostics.Tests;

public class TraceListenerTests
{
    /// <summary>
    /// Reading Registered first registers the recording provider with LogManager before any
    /// listener uses it.
    /// </summary>
    private readonly RecordingLogProvider provider = RecordingLogProvider.Registered;

    [Fact]
    public void LogManagerTraceListener_TurnsEventsDataAndLinesIntoLogEntries()
    {
        Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("bob"), null);
        var listener = new LogManagerTraceListener { Name = "Listener" };
        listener.Attributes["application"] = "TraceApp";
        var source = new TraceSource("TraceSource", SourceLevels.All);
        source.Listeners.Clear();
        source.Listeners.Add(listener);

        source.TraceEvent(TraceEventType.Error, 1, "Failed {0}.", 7);
        // The expected message "1, x" means the null item is dropped and the remaining items are
        // joined with a comma.
        source.TraceData(TraceEventType.Warning, 2, 1, null, "x");
        listener.WriteLine("A line.");

        // The provider is shared across tests, so filtering by application keeps out entries
        // written elsewhere.
        var entries = this.provider.Entries.Where(e => e.Application == "TraceApp").Select(e => (e.Source, e.Type, e.Message, e.User));
        Assert.Equal(
            new[]
            {
                ("TraceSource", TraceEventType.Error, "Failed 7.", "bob"),
                ("TraceSource", TraceEventType.Warning, "1, x", "bob"),
                ("Listener", TraceEventType.Information, "A line.", "bob"),
            },
            entries);
    }

    [Fact]
    public void LogManagerTraceListener_WithoutApplicationOrPrincipal_UsesTheProcessNameAndNoUser()
    {
        // A null principal is what makes User come out as an empty string.
        Thread.CurrentPrincipal = null;
        var listener = new LogManagerTraceListener { Name = "Unnamed" };

        listener.WriteLine("No application.");

        LogEntry entry = Assert.Single(this.provider.Entries, e => e.Message == "No application.");
        Assert.Equal((Process.GetCurrentProcess().ProcessName, string.Empty), (entry.Application, entry.User));
    }
}
