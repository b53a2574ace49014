using System.Configuration;

namespace FendaVia.Em2s.Diagnostics;

/// <summary>
/// Represents the configuration element for the SQL database log provider.
/// </summary>
public sealed class SqlDatabaseLogProviderElement : ConfigurationElement
{
    /// <summary>
    /// The name of the connection string name attribute.
    /// </summary>
    public const string ConnectionStringNameAttributeName = "connectionStringName";

    /// <summary>
    /// The name of the event source attribute.
    /// </summary>
    public const string EventSourceAttributeName = "eventSource";

    /// <summary>
    /// Initializes a new instance of the <see cref="SqlDatabaseLogProviderElement" /> class.
    /// </summary>
    public SqlDatabaseLogProviderElement()
    {
    }

    /// <summary>
    /// Gets or sets the connection string name.
    /// </summary>
    [ConfigurationProperty(ConnectionStringNameAttributeName)]
    public string ConnectionStringName
    {
        // Reads the attribute through the ConfigurationElement indexer; it is optional, and a
        // missing or blank value makes Create fall back to the default connection string.
        get
        {
            return (string)this[ConnectionStringNameAttributeName];
        }

        set
        {
            this[ConnectionStringNameAttributeName] = value;
        }
    }

    /// <summary>
    /// Gets or sets the event source.
    /// </summary>
    [ConfigurationProperty(EventSourceAttributeName, IsRequired = true)]
    public string EventSource
    {
        // The attribute is marked as required, so configuration loading fails if it is missing.
        get
        {
            return (string)this[EventSourceAttributeName];
        }

        set
        {
            this[EventSourceAttributeName] = value;
        }
    }
}
