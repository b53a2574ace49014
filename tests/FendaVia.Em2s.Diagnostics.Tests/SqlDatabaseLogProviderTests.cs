/*
 * Runs SqlDatabaseLogProvider against fresh databases from TestDatabase, covering delayed and
 * explicit flushes, filtered and paged finds, the schema version check, failure handling, and
 * configuration through LogManager in a child process. Log only queues entries; they reach the
 * database after a delay or on Flush. So each test either sleeps or flushes before counting rows.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace FendaVia.Em2s.Diagnostics.Tests;

public class SqlDatabaseLogProviderTests
{
    [Fact]
    public void Log_WritesTheEntriesAfterTheDelayedFlush()
    {
        string connectionString = TestDatabase.Create();
        var provider = new SqlDatabaseLogProvider(TestDatabase.Factory, connectionString, "Tests");

        provider.Log(new[] { TestDatabase.Entry("App", "Delayed"), TestDatabase.Entry("App", "Delayed") });
        // Nothing has been written yet; the rows appear only once the delayed flush has run, which
        // the test expects within four seconds.
        Assert.Equal(0, TestDatabase.CountRows(connectionString));

        Thread.Sleep(4000);
        Assert.Equal(2, TestDatabase.CountRows(connectionString));
    }

    [Fact]
    public void Flush_WritesMoreThanOneBatchAtOnce()
    {
        string connectionString = TestDatabase.Create();
        var provider = new SqlDatabaseLogProvider(TestDatabase.Factory, connectionString, "Tests");

        provider.Log(Enumerable.Range(0, 250).Select(i => TestDatabase.Entry("App", "Batches")));
        // The count is checked right after Flush, so Flush must write synchronously, and all 250
        // entries must land, not only the first batch.
        provider.Flush();

        Assert.Equal(250, TestDatabase.CountRows(connectionString));
    }

    [Fact]
    public void Find_FiltersPagesAndCountsOldestFirst()
    {
        string connectionString = TestDatabase.Create();
        var provider = new SqlDatabaseLogProvider(TestDatabase.Factory, connectionString, "Tests");
        DateTime start = new DateTime(2026, 1, 2, 3, 4, 5, 678, DateTimeKind.Utc);
        // Entries are logged newest first, i from 4 down to 0, with time start + i seconds and
        // type 1 << i: Critical, Error, Warning, Information, Verbose; Find must still return them
        // oldest first.
        provider.Log(Enumerable.Range(0, 5).Reverse().Select(i => TestDatabase.Entry("App", "Found", (TraceEventType)(1 << (i % 5)), "Entry " + i, start.AddSeconds(i))));
        provider.Log(new[] { TestDatabase.Entry("App", "Other"), TestDatabase.Entry("Other", "Found") });
        provider.Flush();

        Page<LogEntry> first = provider.Find(new LogEntryCriteria { Application = new StringCriteria("App"), Source = new StringCriteria("Found"), MaxResults = 2 });
        // StartResults 3 skips entries 0 to 2, so the single item is Entry 3, whose type is 1 <<
        // 3, Information.
        Page<LogEntry> later = provider.Find(new LogEntryCriteria { Application = new StringCriteria("App"), Source = new StringCriteria("Found"), StartResults = 3, MaxResults = 1 });
        // Without an application filter the Other/Found entry also matches, giving 6; offset 4
        // leaves the last App entry followed by that one.
        Page<LogEntry> rest = provider.Find(new LogEntryCriteria { Source = new StringCriteria("Found"), StartResults = 4 });

        Assert.Equal(5, first.TotalResults);
        Assert.Equal(new[] { ("Entry 0", TraceEventType.Critical, start), ("Entry 1", TraceEventType.Error, start.AddSeconds(1)) }, first.Items.Select(e => (e.Message, e.Type, e.DateTime)));
        // Times read back must keep Kind Utc.
        Assert.All(first.Items, e => Assert.Equal(DateTimeKind.Utc, e.DateTime.Kind));
        Assert.Equal((5, "Entry 3", TraceEventType.Information), (later.TotalResults, Assert.Single(later.Items).Message, later.Items[0].Type));
        Assert.Equal(6, rest.TotalResults);
        Assert.Equal(new[] { "App", "Other" }, rest.Items.Select(e => e.Application));
    }

    [Fact]
    public void Constructor_RefusesADatabaseWithoutTheVersionOrWithAnOlderOne()
    {
        string withoutVersion = TestDatabase.Create("INSERT");
        string older = TestDatabase.Create();
        // Sets a version older than the provider accepts; the constructor checks it.
        TestDatabase.Execute(older, "UPDATE [DatabaseVersion] SET [Version] = @value", "1.3.9.9");

        Assert.Throws<InvalidOperationException>(() => new SqlDatabaseLogProvider(TestDatabase.Factory, withoutVersion, "Tests"));
        Assert.Throws<InvalidOperationException>(() => new SqlDatabaseLogProvider(TestDatabase.Factory, older, "Tests"));
    }

    [Fact]
    public void Flush_WhenTheDatabaseFails_KeepsTheEntriesAndWritesOneEventLogLine()
    {
        // The database is created without the batch that creates the Log table, so flushes fail
        // until that batch is run further down.
        string connectionString = TestDatabase.Create("CREATE TABLE [Log]");
        var provider = new SqlDatabaseLogProvider(TestDatabase.Factory, connectionString, "FailingTests");
        TextWriter error = Console.Error;
        var captured = new StringWriter();
        // Event log entries go to standard error, which is captured here and restored in the
        // finally block.
        Console.SetError(captured);
        try
        {
            provider.Log(new[] { TestDatabase.Entry("App", "Kept") });
            provider.Flush();
            provider.Log(new[] { TestDatabase.Entry("App", "Kept") });
            provider.Flush();
        }
        finally
        {
            Console.SetError(error);
        }

        // Two failed flushes must write only one event log line for this source.
        string line = Assert.Single(captured.ToString().Split(Environment.NewLine), l => l.Contains("FailingTests"));
        Assert.StartsWith("Application, FailingTests, Error, An exception occurred in the '", line);
        TestDatabase.Execute(connectionString, TestDatabase.Batches().Single(batch => batch.Contains("CREATE TABLE [Log]")));
        provider.Flush();
        // Both entries were kept through the failures and are written once the table exists.
        Assert.Equal(2, TestDatabase.CountRows(connectionString));
    }

    [Fact]
    public void LogManager_WithTheProviderConfigured_LogsAndFinds()
    {
        string connectionString = TestDatabase.Create();
        // The connection string uses the provider name that the child registers; waiting 4000 ms
        // lets the delayed flush write before Find runs.
        string output = Program.RunConfigured(
            """<logManager provider="FendaVia.Em2s.Diagnostics.SqlDatabaseLogProvider"><sqlDatabaseLogProvider connectionStringName="Log" eventSource="Tests" /></logManager>""",
            $"""<add name="Log" connectionString="{connectionString}" providerName="SqlServerStandIn" />""",
            4000);

        Assert.Equal("1 Logged./child", output);
    }

    [Fact]
    public void LogManager_WithABlankConnectionStringName_UsesTheDefaultEntry()
    {
        // A blank connectionStringName falls back to the DefaultEm2sRepository entry.
        string output = Program.RunConfigured(
            """<logManager provider="FendaVia.Em2s.Diagnostics.SqlDatabaseLogProvider"><sqlDatabaseLogProvider connectionStringName=" " eventSource="Tests" /></logManager>""",
            $"""<add name="DefaultEm2sRepository" connectionString="{TestDatabase.Create()}" providerName="SqlServerStandIn" />""",
            4000);

        Assert.Equal("1 Logged./child", output);
    }

    [Fact]
    public void LogManager_WithAMissingConnectionString_Throws()
    {
        string output = Program.RunConfigured("""<logManager provider="FendaVia.Em2s.Diagnostics.SqlDatabaseLogProvider"><sqlDatabaseLogProvider connectionStringName="Missing" eventSource="Tests" /></logManager>""");

        Assert.Equal("InvalidOperationException: The database connection string is invalid. An entry in 'connectionStrings' with the name 'Missing' could not be found in the 'configuration' configuration section.", output);
    }
}
