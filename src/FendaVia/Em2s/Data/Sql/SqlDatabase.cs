using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;

namespace FendaVia.Em2s.Data.Sql;

/// <summary>
/// Checks the schema version of a SQL database.
/// </summary>
public static class SqlDatabase
{
    /// <summary>
    /// Throws when the database holds no version, or an older one, of the application's schema than the component requires.
    /// </summary>
    /// <param name="factory">The provider of the database.</param>
    /// <param name="connectionString">The connection string of the database.</param>
    /// <param name="component">The component whose <see cref="RequiredDatabaseVersionAttribute" /> names the version.</param>
    /// <param name="applicationName">The name of the application whose schema is versioned.</param>
    public static void CheckRequiredDatabaseVersion(DbProviderFactory factory, string connectionString, object component, string applicationName)
    {
        ValidationHelper.IsNotNull(factory, "factory");
        ValidationHelper.IsNotNullOrWhiteSpace(connectionString, "connectionString");
        ValidationHelper.IsNotNull(component, "component");
        ValidationHelper.IsNotNullOrWhiteSpace(applicationName, "applicationName");

        RequiredDatabaseVersionAttribute required = component.GetType()
            .GetCustomAttributes<RequiredDatabaseVersionAttribute>()
            .FirstOrDefault(attribute => attribute.ApplicationName == applicationName);

        if (required is null)
        {
            return;
        }

        object installed;

        using (DbConnection connection = factory.CreateConnection())
        using (SqlCommandBuilder builder = new SqlCommandBuilder(factory))
        {
            connection.ConnectionString = connectionString;
            connection.Open();

            builder.WriteKeyword("SELECT");
            builder.WriteColumn("Version", "DatabaseVersion");
            builder.WriteLine();
            builder.WriteKeyword("FROM");
            builder.WriteTable("DatabaseVersion");
            builder.WriteLine();
            builder.WriteKeyword("WHERE");
            builder.WriteColumn("Application", "DatabaseVersion");
            builder.WriteOperator("=");
            builder.WriteParameter("application", DbType.AnsiString, applicationName, 100);

            using (DbCommand command = builder.Build())
            {
                command.Connection = connection;
                installed = command.ExecuteScalar();
            }
        }

        if (installed is null || installed is DBNull)
        {
            throw new InvalidOperationException(StringHelper.FormatCurrentCulture(
                "The database holds no version of the '{0}' schema; version {1} is required.",
                applicationName,
                required.Version));
        }

        Version version = Version.Parse((string)installed);
        if (version < required.Version)
        {
            throw new InvalidOperationException(StringHelper.FormatCurrentCulture(
                "The database holds version {0} of the '{1}' schema; version {2} is required.",
                version,
                applicationName,
                required.Version));
        }
    }
}
