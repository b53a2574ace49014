/*
 * Exercises the process-wide LogManager.Current against a shared RecordingLogProvider, and checks
 * configuration-driven creation in a child process through Program.RunConfigured. Current is
 * created once per process, and every test here logs through the same provider. So each test uses
 * its own application name and picks recorded entries by it. Tests that need another provider or
 * no configuration run in a child process, because a provider can't be registered once Current
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using Xunit;

namespace FendaVia.Em2s.Diagnostics.Tests;

public class LogManagerTests
{
    /// <summary>
    /// Shared instance whose Entries build up across every test in this class, so assertions select
    /// entries by application name.
    /// </summary>
    private readonly RecordingLogProvider provider = RecordingLogProvider.Registered;

    [Fact]
    public void Log_StoresTheEntryThroughTheRegisteredProviderAndRaisesNewLogEntry()
    {
        // The stored User is expected to be this principal's identity name, so the principal is
        // set before logging.
        Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("alice"), null);
        var raised = new List<LogEntry>();
        EventHandler<LogEntryEventArgs> handler = (sender, e) => raised.Add(e.Entry);
        LogManager.Current.NewLogEntry += handler;
        DateTime now = DateTime.UtcNow;

        LogManager.Current.Log(now, "LogApp", "Tests", TraceEventType.Warning, "Stored.");
        // Unsubscribing before the asserts keeps this list from collecting entries that later
        // tests log.
        LogManager.Current.NewLogEntry -= handler;

        LogEntry entry = Assert.Single(this.provider.Entries, e => e.Application == "LogApp");
        Assert.Equal((now, "Tests", TraceEventType.Warning, "Stored.", "alice"), (entry.DateTime, entry.Source, entry.Type, entry.Message, entry.User));
        Assert.Contains(entry, raised);
    }

    [Fact]
    public void Log_WithoutAPrincipal_StoresTheEntryWithNoUser()
    {
        Thread.CurrentPrincipal = null;

        LogManager.Current.Log(DateTime.UtcNow, "NoPrincipalApp", "Tests", TraceEventType.Information, "Anonymous.");

        // With no principal the user is stored as an empty string, not null.
        Assert.Equal("", Assert.Single(this.provider.Entries, e => e.Application == "NoPrincipalApp").User);
    }

    [Fact]
    public void Log_RefusesALocalTimeABlankApplicationAndAnUndefinedType()
    {
        Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("alice"), null);

        // DateTime.Now has Kind Local and is refused, a whitespace-only application is refused
        // like an empty one, and 3 lies between Error (2) and Warning (4), naming no
        // TraceEventType member; each refusal names its parameter.
        Assert.Equal("dateTime", Assert.Throws<ArgumentException>(() => LogManager.Current.Log(DateTime.Now, "App", "Tests", TraceEventType.Error, "Local.")).ParamName);
        Assert.Equal("application", Assert.Throws<ArgumentException>(() => LogManager.Current.Log(DateTime.UtcNow, " ", "Tests", TraceEventType.Error, "Blank.")).ParamName);
        Assert.Equal("type", Assert.Throws<ArgumentOutOfRangeException>(() => LogManager.Current.Log(DateTime.UtcNow, "App", "Tests", (TraceEventType)3, "Undefined.")).ParamName);
        Assert.DoesNotContain(this.provider.Entries, e => e.Application == "App");
    }

    [Fact]
    public void Find_ReturnsThePageOfTheRegisteredProvider()
    {
        Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("alice"), null);
        for (int i = 0; i < 3; i++)
        {
            LogManager.Current.Log(DateTime.UtcNow, "FindApp", "Tests", TraceEventType.Information, "Entry " + i);
        }

        // StartResults is a zero-based offset: skipping one of the three entries and taking one
        // gives "Entry 1", while TotalResults still counts all three matches.
        Page<LogEntry> page = LogManager.Current.Find(new LogEntryCriteria { Application = new StringCriteria("FindApp"), StartResults = 1, MaxResults = 1 });

        Assert.Equal(3, page.TotalResults);
        Assert.Equal("Entry 1", Assert.Single(page.Items).Message);
    }

    [Fact]
    public void Criteria_RefuseANonPositiveMaximumAndANegativeStart()
    {
        // Assert.Throws matches the exact type, so a zero maximum must throw ArgumentException
        // itself, while a negative start throws the derived ArgumentOutOfRangeException.
        Assert.Throws<ArgumentException>(() => new LogEntryCriteria { MaxResults = 0 });
        Assert.Throws<ArgumentOutOfRangeException>(() => new LogEntryCriteria { StartResults = -1 });
    }

    [Fact]
    public void RegisterProvider_AfterCurrentIsCreated_Throws()
    {
        // Reading Current creates the manager, and after that registration is closed.
        _ = LogManager.Current;

        var exception = Assert.Throws<InvalidOperationException>(() => LogManager.RegisterProvider(new RecordingLogProvider()));

        Assert.Equal("The log manager has already been created. The 'LogManager.RegisterProvider' method cannot be called.", exception.Message);
    }

    [Fact]
    public void Current_WithoutConfiguration_UsesADummyThatDropsEntries()
    {
        // With no diagnostics section the child's Find reports a total of 0 and no items, so the
        // entry it logged was dropped.
        Assert.Equal("0 ", Program.RunConfigured(null));
    }

    [Fact]
    public void Current_WithAConfiguredProvider_CreatesItThroughItsCreateMethod()
    {
        // The output is the total, then message/user: one entry, "Logged.", logged under the
        // child's principal.
        Assert.Equal("1 Logged./child", Program.RunConfigured("""<logManager provider="FendaVia.Em2s.Diagnostics.Tests.RecordingLogProvider" />"""));
    }

    [Theory]
    [InlineData("No.Such.Provider", "The log provider type 'No.Such.Provider' cannot be found.")]
    [InlineData("System.String", "The type 'System.String' does not implement the 'ILogProvider' interface.")]
    [InlineData("FendaVia.Em2s.Diagnostics.LogManager+DummyLogProvider", "The type 'FendaVia.Em2s.Diagnostics.LogManager+DummyLogProvider' does not define a static 'Create' method.")]
    [InlineData("FendaVia.Em2s.Diagnostics.Tests.WrongReturnLogProvider", "The 'FendaVia.Em2s.Diagnostics.Tests.WrongReturnLogProvider.Instance' static method does not return an object with type 'FendaVia.Em2s.Diagnostics.Tests.WrongReturnLogProvider'.")]
    [InlineData("FendaVia.Em2s.Diagnostics.Tests.WrongArgumentsLogProvider", "The 'FendaVia.Em2s.Diagnostics.Tests.WrongArgumentsLogProvider.Instance' static method cannot be called with invalid arguments.")]
    public void Current_WithAWronglyShapedProvider_Throws(string provider, string message)
    {
        // The child prints the base exception's type name and message, which gives the
        // "InvalidOperationException: " prefix.
        Assert.Equal("InvalidOperationException: " + message, Program.RunConfigured($"""<logManager provider="{provider}" />"""));
    }
}
