// Stand-in for SQL Server, which can't be had here. An ADO.NET provider of its own, registered
// with DbProviderFactories under the invariant name "SqlServerStandIn"; its connection string
// names an SQLite database file (e.g. "Data Source=/tmp/log.db").
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace SqlServerStandIn;

/// <summary>
/// Creates the stand-in's connections and commands, and SQL Server's own parameters.
/// </summary>
public sealed class SqlServerStandInFactory : DbProviderFactory
{
    /// <summary>
    /// The invariant name that the stand-in is registered under.
    /// </summary>
    public const string InvariantName = "SqlServerStandIn";

    /// <summary>
    /// The one instance of the factory.
    /// </summary>
    public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

    private SqlServerStandInFactory()
    {
    }

    /// <summary>
    /// Registers the stand-in with <see cref="DbProviderFactories" />.
    /// </summary>
    public static void Register()
    {
        DbProviderFactories.RegisterFactory(InvariantName, Instance);
    }

    /// <inheritdoc />
    public override DbConnection CreateConnection()
    {
        return new SqlServerStandInConnection();
    }

    /// <inheritdoc />
    public override DbCommand CreateCommand()
    {
        return new SqlServerStandInCommand();
    }

    /// <inheritdoc />
    public override DbParameter CreateParameter()
    {
        return new SqlParameter();
    }
}
