/*
 * Rebuilds the example database from its schema script, writes log entries through the log manager
 * and the trace listener, then reads back the entries for the Example application and prints them.
 * The schema is in place before any logging starts.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using FendaVia.Em2s;
using FendaVia.Em2s.Diagnostics;
using SqlServerStandIn;

// The library's caller: logs and traces into the SQL Server stand-in, as App.config sets them up,
// then prints what the log manager finds.
SqlServerStandInFactory.Register();
string connectionString = ConfigurationManager.ConnectionStrings["DefaultEm2sRepository"].ConnectionString;
// Deletes the database file named by Data Source, so each run starts from an empty database.
File.Delete(new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"].ToString());
using (DbConnection connection = SqlServerStandInFactory.Instance.CreateConnection())
{
    connection.ConnectionString = connectionString;
    connection.Open();
    string schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SqlDatabaseLogProvider.sql"));
    // GO is a batch separator rather than T-SQL, so the script is split on lines holding only GO.
    // Blank pieces are skipped.
    foreach (string batch in Regex.Split(schema, @"^\s*GO\s*$", RegexOptions.Multiline))
    {
        if (!string.IsNullOrWhiteSpace(batch))
        {
            using DbCommand command = connection.CreateCommand();
            command.CommandText = batch;
            command.ExecuteNonQuery();
        }
    }
}

Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("example-user"), null);
TraceConfiguration.Register();

LogManager.Current.Log(DateTime.UtcNow, "Example", "Program", TraceEventType.Information, "The example started.");
LogManager.Current.Log(DateTime.UtcNow, "Example", "Program", TraceEventType.Warning, "A warning through the log manager.");
Trace.TraceError("An error through the trace listener.");

Thread.Sleep(TimeSpan.FromSeconds(3));

Page<LogEntry> page = LogManager.Current.Find(new LogEntryCriteria { Application = new StringCriteria("Example") });
// TotalResults counts every match, while Items holds only this page, so the count can exceed the
// rows printed.
Console.WriteLine("{0} entries for Example:", page.TotalResults);
foreach (LogEntry entry in page.Items)
{
    Console.WriteLine("{0:u}  {1,-11}  {2,-8}  {3,-12}  {4}", entry.DateTime, entry.Type, entry.Source, entry.User, entry.Message);
}
