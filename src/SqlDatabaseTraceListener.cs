using System;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using Microsoft.Data.SqlClient;
using FendaVia.Em2s.Data.Sql;

namespace FendaVia.Em2s.Diagnostics;

/// <summary>
/// Directs tracing or debugging output to a SQL database.
/// </summary>
public sealed class SqlDatabaseTraceListener : LogEntryTraceListenerBase
{
    private static readonly DbProviderFactory DefaultProvider = SqlClientFactory.Instance;
    private const string ProviderAttribute = "provider";
    private const string EventSourceAttribute = "eventSource";

    private readonly string connectionString;
    private readonly object objectLock;
    private SqlDatabaseLogProvider logProvider;
    private DbProviderFactory provider;
    private bool isInitialized;

    /// <summary>
    /// Initializes a new instance of the <see cref="SqlDatabaseTraceListener" /> class with the specified connection string.
    /// </summary>
    /// <param name="connectionString">The database connection string.</param>
    public SqlDatabaseTraceListener(string connectionString)
    {
        // Checked here because the log provider, which validates this again, is created only when
        // the listener is first used.
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            throw new ArgumentException(DiagnosticsResources.SqlDatabaseLogProviderConnectionStringNullOrEmpty, "connectionString");
        }

        this.objectLock = new object();
        this.connectionString = connectionString;
    }

    /// <summary>
    /// Gets the database connection string.
    /// </summary>
    /// <value>The database connection string.</value>
    public string ConnectionString
    {
        get
        {
            return this.connectionString;
        }
    }

    /// <summary>
    /// Gets the database provider factory.
    /// </summary>
    /// <value>The database provider factory.</value>
    public DbProviderFactory Provider
    {
        get
        {
            this.Initialize();
            return this.provider;
        }
    }

    /// <summary>
    /// Gets a value indicating whether the trace listener is thread safe.
    /// </summary>
    /// <returns>true if the trace listener is thread safe; otherwise, false. The default is false.</returns>
    public override bool IsThreadSafe
    {
        // The listener reports itself as thread safe because the log provider locks its own buffer
        // and its flushes.
        get { return true; }
    }

    /// <summary>
    /// The log provider is created on first use because Attributes are filled from configuration
    /// after the constructor runs.
    /// </summary>
    private SqlDatabaseLogProvider LogProvider
    {
        get
        {
            this.Initialize();
            return this.logProvider;
        }
    }

    /// <summary>
    /// Directs the write request to the database.
    /// </summary>
    /// <param name="entry">The entry to be written.</param>
    public override void WriteEntry(LogEntry entry)
    {
        ValidationHelper.IsNotNull(entry, "entry");

        this.LogProvider.Log(entry.AsEnumerable());

        // With AutoFlush on, each entry is written at once instead of waiting for the delayed
        // batch.
        if (Trace.AutoFlush)
        {
            this.Flush();
        }
    }

    /// <summary>
    /// Flushes the output buffer of the database object.
    /// </summary>
    public override void Flush()
    {
        this.LogProvider.Flush();
    }

    /// <summary>
    /// Gets the custom configuration file attributes supported by the trace listener.
    /// </summary>
    /// <returns>The string array of custom configuration file attributes supported by the trace listener.</returns>
    protected override string[] GetSupportedAttributes()
    {
        // The listener accepts these attributes on top of the base ones; an attribute not in this
        // list would be rejected in the configuration file.
        return base.GetSupportedAttributes().Concat(new string[] { ProviderAttribute, EventSourceAttribute }).ToArray();
    }

    /// <summary>
    /// Double-checked initialization: isInitialized is set only after logProvider is assigned, so a
    /// reader that sees true also sees the provider.
    /// </summary>
    private void Initialize()
    {
        if (!this.isInitialized)
        {
            lock (this.objectLock)
            {
                if (!this.isInitialized)
                {
                    if (this.Attributes.ContainsKey(ProviderAttribute))
                    {
                        this.provider = SqlProvider.GetFactory(this.Attributes[ProviderAttribute]);
                    }
                    else
                    {
                        this.provider = DefaultProvider;
                    }

                    // A missing eventSource throws on each use, since isInitialized stays false.
                    if (!this.Attributes.ContainsKey(EventSourceAttribute))
                    {
                        throw new InvalidOperationException(StringHelper.FormatCurrentCulture(DiagnosticsResources.SqlDatabaseTraceListenerMissingAttribute, EventSourceAttribute));
                    }

                    this.logProvider = new SqlDatabaseLogProvider(this.provider, this.connectionString, this.Attributes[EventSourceAttribute]);

                    this.isInitialized = true;
                }
            }
        }
    }
}
