using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace FendaVia.Em2s.Data.Sql;

/// <summary>
/// Gets the ADO.NET providers registered by their invariant names.
/// </summary>
public static class SqlProvider
{
    /// <summary>
    /// The invariant name of the SQL Server provider.
    /// </summary>
    public const string SqlClientInvariantName = "Microsoft.Data.SqlClient";

    static SqlProvider()
    {
        DbProviderFactories.RegisterFactory(SqlClientInvariantName, SqlClientFactory.Instance);
    }

    /// <summary>
    /// Gets the provider registered under the invariant name.
    /// </summary>
    /// <param name="invariantName">The invariant name of the provider.</param>
    /// <returns>The provider's factory.</returns>
    public static DbProviderFactory GetFactory(string invariantName)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(invariantName, "invariantName");

        return DbProviderFactories.GetFactory(invariantName);
    }
}
