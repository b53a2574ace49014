using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SqlServerStandIn;

namespace FendaVia.Em2s.Diagnostics.Tests;

/// <summary>
/// A log provider that keeps its entries in memory; the one registered with LogManager in this process.
/// </summary>
public class RecordingLogProvider : ILogProvider
{
    /// <summary>
    /// The provider registered before any test reads LogManager.Current; tests that use LogManager read it first.
    /// </summary>
    public static readonly RecordingLogProvider Registered = Register();

    public ConcurrentQueue<LogEntry> Entries { get; } = new ConcurrentQueue<LogEntry>();

    public void Log(IEnumerable<LogEntry> entries)
    {
        foreach (LogEntry entry in entries)
        {
            this.Entries.Enqueue(entry);
        }
    }

    public Page<LogEntry> Find(LogEntryCriteria criteria)
    {
        var matches = this.Entries.Where(entry => criteria.Application is null || entry.Application == criteria.Application.Value).ToList();
        return new Page<LogEntry>(matches.Skip(criteria.StartResults).Take(criteria.MaxResults ?? int.MaxValue).ToList(), matches.Count);
    }

    internal static RecordingLogProvider Create(LogManagerElement element) => new RecordingLogProvider();

    private static RecordingLogProvider Register()
    {
        var provider = new RecordingLogProvider();
        LogManager.RegisterProvider(provider);
        return provider;
    }
}

public class WrongReturnLogProvider : RecordingLogProvider
{
    internal static new ILogProvider Create(LogManagerElement element) => null;
}

public class WrongArgumentsLogProvider : RecordingLogProvider
{
    internal static WrongArgumentsLogProvider Create(string element) => null;
}

/// <summary>
/// Makes databases of the SQL Server stand-in from the shipped schema.
/// </summary>
internal static class TestDatabase
{
    static TestDatabase()
    {
        SqlServerStandInFactory.Register();
    }

    public static DbProviderFactory Factory => SqlServerStandInFactory.Instance;

    /// <summary>
    /// Creates a database in a new temporary folder from the schema's batches, less those holding any of the texts given.
    /// </summary>
    public static string Create(params string[] leaveOut)
    {
        string connectionString = "Data Source=" + Path.Combine(Directory.CreateTempSubdirectory("em2s").FullName, "log.db");
        foreach (string batch in Batches().Where(batch => !leaveOut.Any(batch.Contains)))
        {
            Execute(connectionString, batch);
        }

        return connectionString;
    }

    /// <summary>
    /// Gets the batches of the shipped schema, split by its GO lines.
    /// </summary>
    public static string[] Batches()
    {
        string script = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SqlDatabaseLogProvider.sql"));
        return Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline).Where(batch => !string.IsNullOrWhiteSpace(batch)).ToArray();
    }

    public static object Execute(string connectionString, string sql, object value = null)
    {
        using DbConnection connection = Factory.CreateConnection();
        connection.ConnectionString = connectionString;
        connection.Open();
        using DbCommand command = connection.CreateCommand();
        command.CommandText = sql;
        DbParameter parameter = command.CreateParameter();
        parameter.ParameterName = "@value";
        parameter.Value = value ?? DBNull.Value;
        command.Parameters.Add(parameter);
        return command.ExecuteScalar();
    }

    public static long CountRows(string connectionString) => (long)Execute(connectionString, "SELECT COUNT(*) FROM [Log]");

    public static LogEntry Entry(string application, string source, TraceEventType type = TraceEventType.Information, string message = "Message", DateTime? dateTime = null)
    {
        return new LogEntry(dateTime ?? DateTime.UtcNow, application, source, type, message, "user");
    }
}
