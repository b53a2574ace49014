// Stand-in for a SQL Server command: hands the T-SQL to SQLite, rewriting only what SQLite lacks
// (SELECT TOP n, OFFSET ... FETCH NEXT ..., varchar(max), CREATE TYPE ... AS TABLE, and a
// table-valued parameter read as FROM @name, whose rows become a temporary table).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Microsoft.Data.SqlClient.Server;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>
/// A command that runs T-SQL on the SQLite database of its connection.
/// </summary>
public sealed class SqlServerStandInCommand : DbCommand
{
    /// <summary>
    /// Holds the parameters: SQL Server's own collection, so that they are SqlParameter objects.
    /// </summary>
    private readonly SqlCommand parameterHolder = new SqlCommand();

    /// <inheritdoc />
    public override string CommandText { get; set; }

    /// <inheritdoc />
    public override int CommandTimeout { get; set; } = 30;

    /// <inheritdoc />
    public override CommandType CommandType { get; set; } = CommandType.Text;

    /// <inheritdoc />
    public override UpdateRowSource UpdatedRowSource { get; set; }

    /// <inheritdoc />
    public override bool DesignTimeVisible { get; set; }

    /// <inheritdoc />
    protected override DbConnection DbConnection { get; set; }

    /// <inheritdoc />
    protected override DbParameterCollection DbParameterCollection => this.parameterHolder.Parameters;

    /// <inheritdoc />
    protected override DbTransaction DbTransaction { get; set; }

    /// <inheritdoc />
    public override void Cancel()
    {
    }

    /// <inheritdoc />
    public override void Prepare()
    {
    }

    /// <inheritdoc />
    public override int ExecuteNonQuery() => this.Run(command => command.ExecuteNonQuery());

    /// <inheritdoc />
    public override object ExecuteScalar() => this.Run(command => command.ExecuteScalar());

    /// <inheritdoc />
    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => this.Run(command => command.ExecuteReader(behavior));

    /// <inheritdoc />
    protected override DbParameter CreateDbParameter() => new SqlParameter();

    /// <summary>
    /// Rewrites the T-SQL that SQLite lacks into SQLite's own.
    /// </summary>
    /// <param name="sql">The T-SQL.</param>
    /// <returns>The SQL for SQLite.</returns>
    private static string Rewrite(string sql)
    {
        const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        // A table type exists only as a table-valued parameter's temporary table here.
        if (Regex.IsMatch(sql, @"^\s*CREATE\s+TYPE\b", Options))
        {
            return "SELECT NULL WHERE 0";
        }

        sql = Regex.Replace(sql, @"\(\s*max\s*\)", string.Empty, Options);
        sql = Regex.Replace(
            sql,
            @"\bOFFSET\s+(\S+)\s+ROWS?\b(?:\s+FETCH\s+NEXT\s+(\S+)\s+ROWS?\s+ONLY\b)?",
            match => "LIMIT " + (match.Groups[2].Success ? match.Groups[2].Value : "-1") + " OFFSET " + match.Groups[1].Value,
            Options);

        Match top = Regex.Match(sql, @"\bSELECT\s+TOP\s+(\d+)\b", Options);
        if (top.Success)
        {
            sql = sql.Remove(top.Index, top.Length).Insert(top.Index, "SELECT") + Environment.NewLine + "LIMIT " + top.Groups[1].Value;
        }

        return sql;
    }

    private T Run<T>(Func<SqliteCommand, T> execute)
    {
        SqliteConnection connection = ((SqlServerStandInConnection)this.DbConnection).Inner;
        SqliteCommand command = connection.CreateCommand();
        string sql = Rewrite(this.CommandText);
        List<string> tables = new List<string>();

        try
        {
            foreach (SqlParameter parameter in this.parameterHolder.Parameters)
            {
                string name = parameter.ParameterName.StartsWith('@') ? parameter.ParameterName : "@" + parameter.ParameterName;

                if (parameter.SqlDbType == SqlDbType.Structured)
                {
                    string table = "parameter_" + name.Substring(1);
                    CreateTable(connection, table, ((IEnumerable<SqlDataRecord>)parameter.Value).ToList());
                    tables.Add(table);
                    sql = Regex.Replace(sql, Regex.Escape(name) + @"\b", "temp.[" + table + "]");
                }
                else
                {
                    command.Parameters.AddWithValue(name, parameter.Value ?? DBNull.Value);
                }
            }

            command.CommandText = sql;
            return execute(command);
        }
        finally
        {
            foreach (string table in tables)
            {
                using SqliteCommand drop = connection.CreateCommand();
                drop.CommandText = "DROP TABLE temp.[" + table + "]";
                drop.ExecuteNonQuery();
            }
        }
    }

    private static void CreateTable(SqliteConnection connection, string table, IList<SqlDataRecord> records)
    {
        if (records.Count == 0)
        {
            throw new ArgumentException("A table-valued parameter needs at least one row.");
        }

        string[] columns = Enumerable.Range(0, records[0].FieldCount).Select(i => "[" + records[0].GetName(i) + "]").ToArray();

        using SqliteCommand create = connection.CreateCommand();
        create.CommandText = "CREATE TEMP TABLE [" + table + "] (" + string.Join(", ", columns) + ")";
        create.ExecuteNonQuery();

        using SqliteCommand insert = connection.CreateCommand();
        insert.CommandText = "INSERT INTO temp.[" + table + "] VALUES (" + string.Join(", ", columns.Select((column, i) => "@p" + i)) + ")";
        for (int i = 0; i < columns.Length; i++)
        {
            insert.Parameters.Add(new SqliteParameter("@p" + i, null));
        }

        foreach (SqlDataRecord record in records)
        {
            for (int i = 0; i < columns.Length; i++)
            {
                insert.Parameters[i].Value = record.GetValue(i);
            }

            insert.ExecuteNonQuery();
        }
    }
}
