using System;
using System.Data;
using System.Data.Common;
using FendaVia.Em2s.Data.Sql;

namespace FendaVia.Em2s.Diagnostics;

/// <summary>
/// Builds a DbCommand to select log entries from a SQL database.
/// </summary>
internal sealed class SqlSelectLogEntryQueryBuilder : IDisposable
{
    private readonly SqlLogTableDescription tableDescription;
    private SqlCommandBuilder commandBuilder;
    private bool addWhereClause;

    /// <summary>
    /// Initializes a new instance of the <see cref="SqlSelectLogEntryQueryBuilder" /> class.
    /// </summary>
    /// <param name="criteria">The criteria for selecting log entries.</param>
    /// <param name="provider">The data provider factory.</param>
    /// <param name="tableDescription">The table schema description.</param>
    private SqlSelectLogEntryQueryBuilder(LogEntryCriteria criteria, DbProviderFactory provider, SqlLogTableDescription tableDescription)
    {
        ValidationHelper.IsNotNull(criteria, "criteria");
        ValidationHelper.IsNotNull(provider, "provider");
        ValidationHelper.IsNotNull(tableDescription, "tableDescription");

        this.tableDescription = tableDescription;
        this.addWhereClause = true;
        // The builder owns this command builder and releases it on Dispose; Build returns the
        // command before that happens.
        this.commandBuilder = new SqlCommandBuilder(provider);
    }

    /// <summary>
    /// Builds a <see cref="DbCommand" /> object to perform the specified <see cref="LogEntry" /> selection.
    /// </summary>
    /// <param name="criteria">The criteria for selecting log entries.</param>
    /// <param name="provider">The data provider factory.</param>
    /// <param name="tableDescription">The table schema description.</param>
    /// <returns>A <see cref="DbCommand" /> to execute against the database.</returns>
    public static DbCommand Build(LogEntryCriteria criteria, DbProviderFactory provider, SqlLogTableDescription tableDescription)
    {
        ValidationHelper.IsNotNull(criteria, "criteria");
        ValidationHelper.IsNotNull(provider, "provider");
        ValidationHelper.IsNotNull(tableDescription, "tableDescription");

        using (SqlSelectLogEntryQueryBuilder builder = new SqlSelectLogEntryQueryBuilder(criteria, provider, tableDescription))
        {
            // The clauses are written in SQL order, and OFFSET needs the ORDER BY that comes
            // before it.
            builder.BuildSelectClause(criteria);

            builder.BuildFromClause();

            builder.BuildWhereClause(criteria);

            builder.BuildOrderByClause();

            builder.BuildPaginationClause(criteria);

            return builder.commandBuilder.Build();
        }
    }

    /// <summary>
    /// Builds a <see cref="DbCommand" /> object to count the results of the specified <see cref="LogEntry" /> selection.
    /// </summary>
    /// <param name="criteria">The criteria for selecting log entries.</param>
    /// <param name="provider">The data provider factory.</param>
    /// <param name="tableDescription">The table schema description.</param>
    /// <returns>A <see cref="DbCommand" /> to execute against the database.</returns>
    public static DbCommand BuildForCount(LogEntryCriteria criteria, DbProviderFactory provider, SqlLogTableDescription tableDescription)
    {
        ValidationHelper.IsNotNull(criteria, "criteria");
        ValidationHelper.IsNotNull(provider, "provider");
        ValidationHelper.IsNotNull(tableDescription, "tableDescription");

        using (SqlSelectLogEntryQueryBuilder builder = new SqlSelectLogEntryQueryBuilder(criteria, provider, tableDescription))
        {
            // The count uses the same FROM and WHERE as Build but with no ORDER BY or paging, so
            // it gives the total across all pages.
            builder.BuildSelectCountClause();

            builder.BuildFromClause();

            builder.BuildWhereClause(criteria);

            return builder.commandBuilder.Build();
        }
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
        if (this.commandBuilder is not null)
        {
            this.commandBuilder.Dispose();
            this.commandBuilder = null;
        }
    }

    /// <summary>
    /// Builds the select clause for the log entry select query and adds it to the SQL query string.
    /// </summary>
    /// <param name="criteria">The criteria for selecting log entries.</param>
    private void BuildSelectClause(LogEntryCriteria criteria)
    {
        this.commandBuilder.WriteKeyword("SELECT");

        // TOP is used only for the first page. With StartResults above zero, OFFSET/FETCH limits
        // the rows, and T-SQL does not allow both in one query.
        if (criteria.StartResults == 0)
        {
            if (criteria.MaxResults is not null)
            {
                this.commandBuilder.WriteKeyword("TOP");
                // MaxResults is written as a literal here, not as a parameter.
                this.commandBuilder.Write(criteria.MaxResults.Value);
            }
        }

        this.commandBuilder.WriteLine();
        this.commandBuilder.Indent();

        this.commandBuilder.WriteColumn(this.tableDescription.DateTimeColumn, this.tableDescription.Name);
        this.commandBuilder.WriteColumnSeparator();
        this.commandBuilder.WriteLine();

        this.commandBuilder.WriteColumn(this.tableDescription.ApplicationColumn, this.tableDescription.Name);
        this.commandBuilder.WriteColumnSeparator();
        this.commandBuilder.WriteLine();

        this.commandBuilder.WriteColumn(this.tableDescription.SourceColumn, this.tableDescription.Name);
        this.commandBuilder.WriteColumnSeparator();
        this.commandBuilder.WriteLine();

        this.commandBuilder.WriteColumn(this.tableDescription.TypeColumn, this.tableDescription.Name);
        this.commandBuilder.WriteColumnSeparator();
        this.commandBuilder.WriteLine();

        this.commandBuilder.WriteColumn(this.tableDescription.MessageColumn, this.tableDescription.Name);
        this.commandBuilder.WriteColumnSeparator();
        this.commandBuilder.WriteLine();

        this.commandBuilder.WriteColumn(this.tableDescription.UserColumn, this.tableDescription.Name);

        this.commandBuilder.WriteLine();
        this.commandBuilder.Unindent();
    }

    /// <summary>
    /// Builds the select clause to count the number of log entry query results and adds it to the SQL query string.
    /// </summary>
    private void BuildSelectCountClause()
    {
        this.commandBuilder.WriteLine("SELECT");
        this.commandBuilder.Indent();

        this.commandBuilder.WriteKeyword("COUNT");
        this.commandBuilder.WriteOpenParenthesis();
        this.commandBuilder.WriteColumn(this.tableDescription.DateTimeColumn, this.tableDescription.Name);
        this.commandBuilder.WriteCloseParenthesis();

        this.commandBuilder.WriteLine();
        this.commandBuilder.Unindent();
    }

    /// <summary>
    /// Builds the from clause for the log entry select query and adds it to the SQL query string.
    /// </summary>
    private void BuildFromClause()
    {
        this.commandBuilder.WriteLine("FROM");
        this.commandBuilder.Indent();

        this.commandBuilder.WriteTable(this.tableDescription.Name);

        this.commandBuilder.WriteLine();
        this.commandBuilder.Unindent();
    }

    /// <summary>
    /// Builds the where clause for the log entry select query and adds it to the SQL query string.
    /// </summary>
    /// <param name="criteria">The criteria for selecting log entries.</param>
    private void BuildWhereClause(LogEntryCriteria criteria)
    {
        if (criteria.Application is not null)
        {
            this.AddCriteria(
                this.tableDescription.Name,
                this.tableDescription.ApplicationColumn,
                criteria.Application,
                "application",
                DbType.String,
                this.tableDescription.ApplicationColumnSize);
        }

        if (criteria.Source is not null)
        {
            this.AddCriteria(
                this.tableDescription.Name,
                this.tableDescription.SourceColumn,
                criteria.Source,
                "source",
                DbType.String,
                this.tableDescription.SourceColumnSize);
        }
    }

    /// <summary>
    /// Builds the order by clause for the log entry select query and adds it to the SQL query string.
    /// </summary>
    private void BuildOrderByClause()
    {
        this.commandBuilder.WriteLine("ORDER BY");
        this.commandBuilder.Indent();

        this.commandBuilder.WriteColumn(this.tableDescription.DateTimeColumn, this.tableDescription.Name);

        this.commandBuilder.WriteLine();
        this.commandBuilder.Unindent();
    }

    /// <summary>
    /// Builds the pagination clause for the log entry select query and adds it to the SQL query string.
    /// </summary>
    /// <param name="criteria">The criteria for selecting log entries.</param>
    private void BuildPaginationClause(LogEntryCriteria criteria)
    {
        // No OFFSET clause is written when StartResults is zero, so the first page relies on TOP
        // instead.
        if (criteria.StartResults > 0)
        {
            this.commandBuilder.WriteKeyword("OFFSET");
            this.commandBuilder.WriteParameter("startResults", DbType.Int32, criteria.StartResults);
            // Example: StartResults 20 with MaxResults 10 returns rows 21 to 30 in DateTime order.
            this.commandBuilder.WriteLine("ROW");

            if (criteria.MaxResults is not null)
            {
                this.commandBuilder.WriteKeyword("FETCH NEXT");
                this.commandBuilder.WriteParameter("maxResults", DbType.Int32, criteria.MaxResults.Value);
                this.commandBuilder.WriteLine("ROWS ONLY");
            }
        }
    }

    /// <summary>
    /// Adds an AND or WHERE clause to the query, depending on if a WHERE clause has already been added yet.
    /// </summary>
    private void AddAndOrWhereClause()
    {
        // The first criterion opens WHERE and every later one is joined with AND.
        if (this.addWhereClause)
        {
            this.commandBuilder.WriteLine("WHERE");
            this.addWhereClause = false;
            this.commandBuilder.Indent();
        }
        else
        {
            // Indent here is balanced by the Unindent in AddCriteria, whichever branch runs.
            this.commandBuilder.Indent();
            this.commandBuilder.WriteKeyword("AND");
        }
    }

    /// <summary>
    /// Adds criteria to the query.
    /// </summary>
    /// <param name="table">The table to include in the criteria.</param>
    /// <param name="column">The column to include in the criteria.</param>
    /// <param name="criteria">The criteria.</param>
    /// <param name="parameterName">The name of the SQL parameter to add to the command object.</param>
    /// <param name="parameterType">The type of the SQL parameter to add to the command object.</param>
    /// <param name="size">The maximum size for the SQL parameter, if appropriate.</param>
    private void AddCriteria(string table, string column, StringCriteria criteria, string parameterName, DbType parameterType, int size)
    {
        this.AddAndOrWhereClause();

        this.commandBuilder.WriteOpenParenthesis();

        this.commandBuilder.WriteColumn(column, table);
        this.commandBuilder.WriteOperator("=");
        // The value goes in as a sized parameter, not text, and it is matched only by equality.
        this.commandBuilder.WriteParameter(parameterName, parameterType, criteria.Value, size);

        this.commandBuilder.WriteCloseParenthesis();

        this.commandBuilder.Unindent();
        this.commandBuilder.WriteLine();
    }
}
