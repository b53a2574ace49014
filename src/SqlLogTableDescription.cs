using Microsoft.Data.SqlClient.Server;

namespace FendaVia.Em2s.Diagnostics;

/// <summary>
/// Describes the layout of a SQL database log table.
/// </summary>
internal sealed class SqlLogTableDescription
{
    private static readonly SqlLogTableDescription instance = new SqlLogTableDescription();

    /// <summary>
    /// Initializes a new instance of the SqlLogTableDescription class.
    /// </summary>
    private SqlLogTableDescription()
    {
    }

    /// <summary>
    /// Gets an instance of this object.
    /// </summary>
    /// <value>An instance of this object.</value>
    public static SqlLogTableDescription Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Gets the name of the log table.
    /// </summary>
    /// <value>The name of the log table.</value>
    public string Name
    {
        get
        {
            // The table name is placed into SQL text without parameters, so it must stay a valid
            // identifier.
            return "Log";
        }
    }

    /// <summary>
    /// Gets the log date and time column.
    /// </summary>
    /// <value>The log event date and time colunn.</value>
    public string DateTimeColumn
    {
        get
        {
            return "DateTime";
        }
    }

    /// <summary>
    /// Gets the application column.
    /// </summary>
    /// <value>The application column.</value>
    public string ApplicationColumn
    {
        get
        {
            return "Application";
        }
    }

    /// <summary>
    /// Gets the application column size.
    /// </summary>
    /// <value>The application column size.</value>
    public int ApplicationColumnSize
    {
        get
        {
            // Matches the varchar length used for the table-valued parameter and for the filter
            // parameter on this column.
            return 100;
        }
    }

    /// <summary>
    /// Gets the message column.
    /// </summary>
    /// <value>The message column.</value>
    public string MessageColumn
    {
        get
        {
            return "Message";
        }
    }

    /// <summary>
    /// Gets the user column.
    /// </summary>
    /// <value>The user column.</value>
    public string UserColumn
    {
        get
        {
            return "User";
        }
    }

    /// <summary>
    /// Gets the user column size.
    /// </summary>
    /// <value>The user column size.</value>
    public int UserColumnSize
    {
        get
        {
            // Sets the varchar length of the User column in the record metadata.
            return 50;
        }
    }

    /// <summary>
    /// Gets the message column size.
    /// </summary>
    /// <value>The message column size.</value>
    public long MessageColumnSize
    {
        get
        {
            // SqlMetaData.Max gives a varchar(max) message column with no length limit.
            return SqlMetaData.Max;
        }
    }

    /// <summary>
    /// Gets the source column.
    /// </summary>
    /// <value>The source column.</value>
    public string SourceColumn
    {
        get
        {
            return "Source";
        }
    }

    /// <summary>
    /// Gets the source column size.
    /// </summary>
    /// <value>The source column size.</value>
    public int SourceColumnSize
    {
        get
        {
            // Also used as the size of the "source" filter parameter.
            return 100;
        }
    }

    /// <summary>
    /// Gets the type column.
    /// </summary>
    /// <value>The type column.</value>
    public string TypeColumn
    {
        get
        {
            return "Type";
        }
    }
}
