using System.Configuration;
using System.Data.Common;

namespace FendaVia.Em2s.Data.Sql;

/// <summary>
/// Reads the connection strings of the application's configuration file.
/// </summary>
public static class SqlConfiguration
{
    /// <summary>
    /// Gets the named connection string.
    /// </summary>
    /// <param name="name">The name of the connection string.</param>
    /// <returns>The connection string, or null when there is no entry of that name.</returns>
    public static string GetConnectionString(string name)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(name, "name");

        return ConfigurationManager.ConnectionStrings[name]?.ConnectionString;
    }

    /// <summary>
    /// Gets the provider that the named connection string names.
    /// </summary>
    /// <param name="name">The name of the connection string.</param>
    /// <returns>The factory of the entry's provider; SQL Server's when it names none.</returns>
    public static DbProviderFactory GetConnectionStringProvider(string name)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(name, "name");

        string providerName = ConfigurationManager.ConnectionStrings[name]?.ProviderName;
        return SqlProvider.GetFactory(string.IsNullOrWhiteSpace(providerName) ? SqlProvider.SqlClientInvariantName : providerName);
    }
}
