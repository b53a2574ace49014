/*
 * Buffers log entries in memory, writes them to the SQL Server log table in batches through a
 * table-valued parameter, and reads pages of entries back. Log appends to a shared pending list
 * and, if no flush is scheduled, schedules one two seconds later. Flush swaps the pending list out
 * under a lock and sends it in chunks of up to 100. On a database error it puts the unsent rest
 * back and retries after ten seconds. Find runs a select query and a count query built from the
 * same criteria on one connection, and Create resolves the connection string and provider from
 * configuration before calling the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Security;
using System.Threading.Tasks;
using System.Transactions;
using Microsoft.Data.SqlClient.Server;
using FendaVia.Em2s.Data;
using FendaVia.Em2s.Data.Sql;

namespace FendaVia.Em2s.Diagnostics;

/// <summary>
/// Provides data persistence for log entries in a SQL Server database.
/// </summary>
[RequiredDatabaseVersion(SqlDatabaseLogProviderApplicationName, "1.4.0.0")]
public sealed class SqlDatabaseLogProvider : ILogProvider
{
    /// <summary>
    /// Application name passed to the database version check and used in the class attribute.
    /// </summary>
    private const string SqlDatabaseLogProviderApplicationName = "Em2sSqlDatabaseLogProvider";
    /// <summary>
    /// Upper bound on rows per INSERT; with 250 pending entries, Flush sends batches of 100, 100
    /// and 50.
    /// </summary>
    private const int MaximumBatchLogCount = 100;
    /// <summary>
    /// Delay between the first Log call after a flush and the scheduled Flush, so entries logged
    /// within that window share one write.
    /// </summary>
    private static readonly TimeSpan DelayedFlushTimeSpan = TimeSpan.FromSeconds(2);
    /// <summary>
    /// Retry delay used after a batch fails with a DbException.
    /// </summary>
    private static readonly TimeSpan DelayedFlushAfterException = TimeSpan.FromSeconds(10);

    private readonly DbProviderFactory factory;
    private readonly string connectionString;
    /// <summary>
    /// pendingEntriesLock guards pendingEntries and flushTask, while flushLock serialises whole
    /// flushes; Flush always takes flushLock first, then pendingEntriesLock.
    /// </summary>
    private readonly object pendingEntriesLock;
    private readonly object flushLock;
    private readonly EventLog eventLog;
    /// <summary>
    /// Set by the first failed batch and cleared by the next successful one, so a run of failures
    /// writes only one event log entry.
    /// </summary>
    private bool databaseExceptionOccurred;
    /// <summary>
    /// Replaced rather than cleared on each flush, so Log can keep appending while the old list is
    /// being written.
    /// </summary>
    private List<LogEntry> pendingEntries;
    /// <summary>
    /// Non-null while a delayed Flush scheduled from Log is pending; Flush resets it to null.
    /// </summary>
    private Task flushTask;

    /// <summary>
    /// Initializes a new SqlDatabaseLogProvider based on the specified DbProviderFactory and connection string.
    /// </summary>
    /// <param name="factory">The DbProviderFactory to create connections to the database.</param>
    /// <param name="connectionString">The database connection string.</param>
    /// <param name="eventSource">The event source to write internal log errors to.</param>
    public SqlDatabaseLogProvider(DbProviderFactory factory, string connectionString, string eventSource)
    {
        ValidationHelper.IsNotNull(factory, "factory");
        ValidationHelper.IsNotNullOrWhiteSpace(connectionString, "connectionString");
        ValidationHelper.IsNotNullOrWhiteSpace(eventSource, "eventSource");

        try
        {
            // The result is discarded; the call is made so that a SecurityException raised while
            // looking up event sources is reported below before any other setup.
            EventLog.SourceExists(eventSource);
        }
        catch (SecurityException exception)
        {
            // Written under the Application log with the process name and exception text, then
            // rethrown so construction fails.
            EventLog.WriteEntry(
                "Application",
                StringHelper.FormatCurrentUICulture(
                    DiagnosticsResources.SqlDatabaseLogProviderUnableToCreateEventLogSource,
                    eventSource,
                    Process.GetCurrentProcess().ProcessName,
                    exception.ToString()),
                EventLogEntryType.Error);
            throw;
        }

        // Later flush errors are written here, under the configured source in the Application log
        // of the local machine.
        eventLog = new EventLog("Application", ".", eventSource);

        // Runs before any field is assigned, so a failed version check leaves no usable instance.
        SqlDatabase.CheckRequiredDatabaseVersion(factory, connectionString, this, SqlDatabaseLogProviderApplicationName);

        this.factory = factory;
        this.connectionString = connectionString;
        this.flushLock = new object();
        this.pendingEntriesLock = new object();
        this.pendingEntries = new List<LogEntry>();
    }

    /// <summary>
    /// Logs the specified entries.
    /// </summary>
    /// <param name="entries">The log entries.</param>
    public void Log(IEnumerable<LogEntry> entries)
    {
        ValidationHelper.AllItemsAreNotNull(entries, "entries");

        lock (this.pendingEntriesLock)
        {
            // The sequence is enumerated under the lock, so a slow enumerator holds up other
            // loggers and flushes.
            pendingEntries.AddRange(entries);

            // Only the first Log call after a flush schedules a timer; later calls within the two
            // seconds ride on it.
            if (flushTask is null)
            {
                // The continuation runs Flush whether or not the delay faulted; Flush clears
                // flushTask so the next Log can schedule again.
                flushTask = Task.Delay(DelayedFlushTimeSpan).ContinueWith(t => this.Flush());
            }
        }
    }

    /// <summary>
    /// Finds a page of log entries matching the specified filter criteria.
    /// </summary>
    /// <param name="criteria">The filter criteria to be matched.</param>
    /// <returns>A <see cref="Page{T}" /> of <see cref="LogEntry" /> providing log entry details.</returns>
    public Page<LogEntry> Find(LogEntryCriteria criteria)
    {
        ValidationHelper.IsNotNull(criteria, "criteria");

        List<LogEntry> logEntries;
        int totalResults;

        using (DbConnection connection = this.factory.CreateConnection())
        {
            connection.ConnectionString = this.connectionString;
            connection.Open();

            // Builds the paged select, whose columns come out in the order ToLogEntry reads them
            // by index.
            using (DbCommand command = SqlSelectLogEntryQueryBuilder.Build(criteria, this.factory, SqlLogTableDescription.Instance))
            {
                command.Connection = connection;

                logEntries = new List<LogEntry>();

                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        logEntries.Add(SqlLogEntryMapper.Instance.ToLogEntry(reader));
                    }
                }
            }

            // The count query uses the same WHERE criteria but no TOP, OFFSET or ORDER BY, so it
            // counts every matching row, for example 340 behind a page of 20.
            using (DbCommand command = SqlSelectLogEntryQueryBuilder.BuildForCount(criteria, this.factory, SqlLogTableDescription.Instance))
            {
                command.Connection = connection;

                // ExecuteScalar returns the COUNT value, which is converted to int.
                totalResults = Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);
            }
        }

        return new Page<LogEntry>(logEntries, totalResults);
    }

    /// <summary>
    /// Flushes the buffer.
    /// </summary>
    public void Flush()
    {
        // Held for the whole write so a timer flush and an explicit flush, such as one triggered
        // by AutoFlush in the trace listener, cannot interleave their batches.
        lock (this.flushLock)
        {
            List<LogEntry> outbox;
            lock (this.pendingEntriesLock)
            {
                // Cleared first, even when nothing is pending, so the next Log schedules a new
                // delayed flush.
                this.flushTask = null;

                if (pendingEntries.Count == 0)
                {
                    return;
                }

                // The filled list becomes this flush's outbox and Log gets a fresh one, so the
                // database work runs outside pendingEntriesLock.
                outbox = pendingEntries;
                pendingEntries = new List<LogEntry>();
            }

            // Copies all six columns from the @logEntries table-valued parameter into the log
            // table with one statement per batch.
            string sql = StringHelper.FormatInvariantCulture(
                "INSERT INTO {0} ([{1}], [{2}], [{3}], [{4}], [{5}], [{6}]) SELECT [{1}], [{2}], [{3}], [{4}], [{5}], [{6}] FROM @logEntries",
                SqlLogTableDescription.Instance.Name,
                SqlLogTableDescription.Instance.DateTimeColumn,
                SqlLogTableDescription.Instance.ApplicationColumn,
                SqlLogTableDescription.Instance.SourceColumn,
                SqlLogTableDescription.Instance.TypeColumn,
                SqlLogTableDescription.Instance.MessageColumn,
                SqlLogTableDescription.Instance.UserColumn);

            // The outbox shrinks only after a batch succeeds; on failure the loop is left through
            // the return below.
            while (outbox.Count > 0)
            {
                // GetRange copies up to the first 100 entries, and the outbox itself is left
                // unchanged until the insert succeeds.
                IList<LogEntry> batch = outbox.GetRange(0, Math.Min(MaximumBatchLogCount, outbox.Count));

                using (DbConnection connection = this.factory.CreateConnection())
                {
                    connection.ConnectionString = this.connectionString;

                    using (DbCommand command = this.factory.CreateCommand())
                    {
                        command.CommandText = sql;
                        command.Connection = connection;

                        List<SqlDataRecord> recordList = new List<SqlDataRecord>();
                        foreach (LogEntry entry in batch)
                        {
                            recordList.Add(SqlLogEntryMapper.Instance.ToRecord(entry));
                        }

                        // The cast requires the factory to produce SqlClient commands, because a
                        // structured parameter needs SqlParameter's SqlDbType and TypeName.
                        var parameter = (Microsoft.Data.SqlClient.SqlParameter)command.CreateParameter();
                        parameter.ParameterName = "logEntries";
                        parameter.SqlDbType = SqlDbType.Structured;
                        // This database table type must have columns that line up with the
                        // mapper's record metadata.
                        parameter.TypeName = "[dbo].[LogEntry]";
                        parameter.Value = recordList;
                        command.Parameters.Add(parameter);

                        // Suppress keeps the insert out of any ambient transaction of the caller,
                        // so logged rows are kept even if that transaction rolls back; the
                        // connection is therefore opened inside this scope.
                        using (var transactionScope = new TransactionScope(TransactionScopeOption.Suppress))
                        {
                            try
                            {
                                connection.Open();
                                command.ExecuteNonQuery();

                                // A success re-arms error reporting for the next failure.
                                this.databaseExceptionOccurred = false;

                                // Removes exactly the rows just written, so the next iteration
                                // takes the following batch.
                                outbox.RemoveRange(0, batch.Count);
                            }
                            catch (DbException exception)
                            {
                                lock (this.pendingEntriesLock)
                                {
                                    // Everything still in the outbox, including the failed batch,
                                    // is appended after any entries logged since the swap, so that
                                    // it is retried.
                                    this.pendingEntries.AddRange(outbox);
                                }

                                // Only the first failure in a run is written to the event log.
                                if (!this.databaseExceptionOccurred)
                                {
                                    string message = StringHelper.FormatInvariantCulture(
                                        DiagnosticsResources.SqlDatabaseLogProviderFlushError,
                                        Process.GetCurrentProcess().ProcessName,
                                        exception.ToString());
                                    this.eventLog.WriteEntry(message, EventLogEntryType.Error);

                                    this.databaseExceptionOccurred = true;
                                }

                                // The retry is not stored in flushTask, so a Log call in the
                                // meantime can schedule its own flush as well; the two then
                                // serialise on flushLock.
                                _ = Task.Delay(DelayedFlushAfterException).ContinueWith(t => this.Flush());

                                // Leaves the loop and the transaction scope without calling
                                // Complete, and the re-queued entries wait for the retry.
                                return;
                            }

                            // Reached only after a successful insert.
                            transactionScope.Complete();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SqlDatabaseLogProvider" /> class based on the specified <see cref="LogManagerElement" />.
    /// </summary>
    /// <param name="element">The configuration element to get configuration settings from.</param>
    /// <returns>A <see cref="SqlDatabaseLogProvider" /> object.</returns>
    internal static SqlDatabaseLogProvider Create(LogManagerElement element)
    {
        ValidationHelper.IsNotNull(element, "element");

        string connectionString;
        DbProviderFactory factory;

        // An unset or blank connectionStringName falls back to the DefaultEm2sRepository
        // connection string.
        if (string.IsNullOrWhiteSpace(element.SqlDatabaseLogProvider.ConnectionStringName))
        {
            connectionString = SqlConfiguration.GetConnectionString("DefaultEm2sRepository");
            // A null lookup means the named string is absent, and the message cites the
            // configuration path where it can be set.
            if (connectionString == null)
            {
                throw new InvalidOperationException(
                    StringHelper.FormatCurrentCulture(
                        DiagnosticsResources.SqlDatabaseLogProviderNoDefaultConnectionString,
                        "connectionStringName",
                        "fendaVia.em2s.diagnostics",
                        "logManager",
                        "sqlDatabaseLogProvider",
                        "DefaultEm2sRepository"));
            }

            // The provider factory comes from the same connection string entry, so the two match.
            factory = SqlConfiguration.GetConnectionStringProvider("DefaultEm2sRepository");
        }
        else
        {
            connectionString = SqlConfiguration.GetConnectionString(element.SqlDatabaseLogProvider.ConnectionStringName);
            if (connectionString == null)
            {
                throw new InvalidOperationException(
                    StringHelper.FormatCurrentCulture(
                        DiagnosticsResources.SqlDatabaseLogProviderConnectionStringNotFound,
                        element.SqlDatabaseLogProvider.ConnectionStringName,
                        "connectionStringName",
                        "fendaVia.em2s.diagnostics",
                        "logManager",
                        "sqlDatabaseLogProvider",
                        "DefaultEm2sRepository"));
            }

            factory = SqlConfiguration.GetConnectionStringProvider(element.SqlDatabaseLogProvider.ConnectionStringName);
        }

        // The event source is taken from the same element, and the constructor rejects it if it is
        // blank.
        return new SqlDatabaseLogProvider(factory, connectionString, element.SqlDatabaseLogProvider.EventSource);
    }
}
