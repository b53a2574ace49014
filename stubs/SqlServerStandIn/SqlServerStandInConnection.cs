// Stand-in for a SQL Server connection: a connection to the SQLite database that the connection
// string names.
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>
/// A connection to the SQLite database that stands in for SQL Server.
/// </summary>
public sealed class SqlServerStandInConnection : DbConnection
{
    /// <summary>
    /// Gets the SQLite connection that commands run on.
    /// </summary>
    internal SqliteConnection Inner { get; } = new SqliteConnection();

    /// <inheritdoc />
    public override string ConnectionString
    {
        get => this.Inner.ConnectionString;
        set => this.Inner.ConnectionString = value;
    }

    /// <inheritdoc />
    public override string Database => this.Inner.Database;

    /// <inheritdoc />
    public override string DataSource => this.Inner.DataSource;

    /// <inheritdoc />
    public override string ServerVersion => this.Inner.ServerVersion;

    /// <inheritdoc />
    public override ConnectionState State => this.Inner.State;

    /// <inheritdoc />
    public override void ChangeDatabase(string databaseName) => this.Inner.ChangeDatabase(databaseName);

    /// <inheritdoc />
    public override void Open() => this.Inner.Open();

    /// <inheritdoc />
    public override void Close() => this.Inner.Close();

    /// <inheritdoc />
    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => this.Inner.BeginTransaction(isolationLevel);

    /// <inheritdoc />
    protected override DbCommand CreateDbCommand() => new SqlServerStandInCommand { Connection = this };

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.Inner.Dispose();
        }

        base.Dispose(disposing);
    }
}
