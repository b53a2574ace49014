using System;
using System.CodeDom.Compiler;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;

namespace FendaVia.Em2s.Data.Sql;

/// <summary>
/// Writes the text of a T-SQL command token by token and adds its parameters to a command of a provider.
/// </summary>
public sealed class SqlCommandBuilder : IDisposable
{
    private readonly DbCommand command;
    private IndentedTextWriter writer;

    /// <summary>
    /// Marks that the next token needs a space before it.
    /// </summary>
    private bool separate;

    /// <summary>
    /// Initializes a new instance of the <see cref="SqlCommandBuilder" /> class.
    /// </summary>
    /// <param name="provider">The provider whose command is built.</param>
    public SqlCommandBuilder(DbProviderFactory provider)
    {
        ValidationHelper.IsNotNull(provider, "provider");

        this.command = provider.CreateCommand();
        this.writer = new IndentedTextWriter(new StringWriter(CultureInfo.InvariantCulture), "    ");
    }

    /// <summary>
    /// Writes a keyword.
    /// </summary>
    /// <param name="keyword">The keyword.</param>
    public void WriteKeyword(string keyword)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(keyword, "keyword");

        this.WriteToken(keyword);
    }

    /// <summary>
    /// Writes a literal number.
    /// </summary>
    /// <param name="value">The number.</param>
    public void Write(int value)
    {
        this.WriteToken(value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Writes a table name.
    /// </summary>
    /// <param name="table">The name of the table.</param>
    public void WriteTable(string table)
    {
        this.WriteToken(Quote(table));
    }

    /// <summary>
    /// Writes a column name qualified by its table.
    /// </summary>
    /// <param name="column">The name of the column.</param>
    /// <param name="table">The name of the table.</param>
    public void WriteColumn(string column, string table)
    {
        this.WriteToken(Quote(table) + "." + Quote(column));
    }

    /// <summary>
    /// Writes the separator between two columns.
    /// </summary>
    public void WriteColumnSeparator()
    {
        this.writer.Write(",");
    }

    /// <summary>
    /// Writes an opening parenthesis.
    /// </summary>
    public void WriteOpenParenthesis()
    {
        this.WriteToken("(");
        this.separate = false;
    }

    /// <summary>
    /// Writes a closing parenthesis.
    /// </summary>
    public void WriteCloseParenthesis()
    {
        this.writer.Write(")");
    }

    /// <summary>
    /// Writes an operator.
    /// </summary>
    /// <param name="value">The operator.</param>
    public void WriteOperator(string value)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(value, "value");

        this.WriteToken(value);
    }

    /// <summary>
    /// Writes a parameter and adds it to the command.
    /// </summary>
    /// <param name="name">The name of the parameter, without the @.</param>
    /// <param name="type">The type of the parameter.</param>
    /// <param name="value">The value of the parameter.</param>
    public void WriteParameter(string name, DbType type, object value)
    {
        this.WriteParameter(name, type, value, 0);
    }

    /// <summary>
    /// Writes a parameter of a maximum size and adds it to the command.
    /// </summary>
    /// <param name="name">The name of the parameter, without the @.</param>
    /// <param name="type">The type of the parameter.</param>
    /// <param name="value">The value of the parameter.</param>
    /// <param name="size">The maximum size of the parameter, or 0 to take the size of the value.</param>
    public void WriteParameter(string name, DbType type, object value, int size)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(name, "name");

        DbParameter parameter = this.command.CreateParameter();
        parameter.ParameterName = "@" + name;
        parameter.DbType = type;
        parameter.Value = value ?? DBNull.Value;
        parameter.Size = size;
        this.command.Parameters.Add(parameter);

        this.WriteToken(parameter.ParameterName);
    }

    /// <summary>
    /// Ends the current line.
    /// </summary>
    public void WriteLine()
    {
        this.writer.WriteLine();
        this.separate = false;
    }

    /// <summary>
    /// Writes a keyword and ends the line.
    /// </summary>
    /// <param name="keyword">The keyword.</param>
    public void WriteLine(string keyword)
    {
        this.WriteKeyword(keyword);
        this.WriteLine();
    }

    /// <summary>
    /// Indents the lines that follow by one more level.
    /// </summary>
    public void Indent()
    {
        this.writer.Indent++;
    }

    /// <summary>
    /// Indents the lines that follow by one less level.
    /// </summary>
    public void Unindent()
    {
        this.writer.Indent--;
    }

    /// <summary>
    /// Gets the command with the text written so far and its parameters.
    /// </summary>
    /// <returns>The command.</returns>
    public DbCommand Build()
    {
        this.command.CommandText = this.writer.InnerWriter.ToString();
        return this.command;
    }

    /// <summary>
    /// Releases the writer.
    /// </summary>
    public void Dispose()
    {
        if (this.writer is not null)
        {
            this.writer.Dispose();
            this.writer = null;
        }
    }

    private static string Quote(string name)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(name, "name");

        return "[" + name.Replace("]", "]]", StringComparison.Ordinal) + "]";
    }

    private void WriteToken(string token)
    {
        if (this.separate)
        {
            this.writer.Write(" ");
        }

        this.writer.Write(token);
        this.separate = true;
    }
}
