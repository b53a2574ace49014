/*
 * Converts between LogEntry objects and SQL Server rows. ToRecord builds SqlDataRecord rows for
 * the table-valued insert, using column positions fixed when the single shared instance is built
 * from the table description. ToLogEntry reads a select row using fixed column indexes. Event
 * types travel as a byte from 0 to 9 through two mirrored lookup methods.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using Microsoft.Data.SqlClient.Server;

namespace FendaVia.Em2s.Diagnostics;

/// <summary>
/// Provides methods for converting SQL Server database objects to <see cref="LogEntry" /> objects and vice versa.
/// </summary>
internal sealed class SqlLogEntryMapper
{
    /// <summary>
    /// Built once at type initialisation; the metadata it holds is shared by every record ToRecord
    /// creates.
    /// </summary>
    private static readonly SqlLogEntryMapper instance = new SqlLogEntryMapper(SqlLogTableDescription.Instance);

    /// <summary>
    /// Column descriptions in insert order; every SqlDataRecord is created from this array, so the
    /// stored positions index into it.
    /// </summary>
    private readonly SqlMetaData[] recordMetadata;
    /// <summary>
    /// Positions returned while the metadata list was filled, so each setter writes to the column
    /// it was described with.
    /// </summary>
    private readonly LogEntryTypeColumns logEntryTypeColumns;

    /// <summary>
    /// Initializes a new instance of the <see cref="SqlLogEntryMapper" /> object.
    /// </summary>
    /// <param name="table">The table description to use.</param>
    private SqlLogEntryMapper(SqlLogTableDescription table)
    {
        ValidationHelper.IsNotNull(table, "table");

        var recordMetadataList = new List<SqlMetaData>();

        // The nested constructor appends to recordMetadataList as it records positions, so the
        // list is turned into an array only afterwards.
        this.logEntryTypeColumns = new LogEntryTypeColumns(table, recordMetadataList);

        this.recordMetadata = recordMetadataList.ToArray();
    }

    /// <summary>
    /// Gets an instance of this object.
    /// </summary>
    /// <value>An instance of this object.</value>
    public static SqlLogEntryMapper Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Maps the current row of a data reader to a <see cref="LogEntry" /> object.
    /// </summary>
    /// <param name="reader">The database object to map to a <see cref="LogEntry" />.</param>
    /// <returns>A <see cref="LogEntry" /> object.</returns>
    public LogEntry ToLogEntry(System.Data.Common.DbDataReader reader)
    {
        ValidationHelper.IsNotNull(reader, "reader");
        // This only checks that the result set has rows; moving onto a row with Read is left to
        // the caller, as Find does.
        ValidationHelper.IsTrue<InvalidOperationException>(reader.HasRows, "HasRows");

        // The stored value carries no kind, so the DateTime is marked UTC; the indexes follow the
        // select order DateTime, Application, Source, Type, Message, User.
        return new LogEntry(
            DateTime.SpecifyKind(reader.GetDateTime(SelectQueryColumns.DateTimeIndex), DateTimeKind.Utc),
            reader.GetString(SelectQueryColumns.ApplicationIndex),
            reader.GetString(SelectQueryColumns.SourceIndex),
            ByteToEventType(reader.GetByte(SelectQueryColumns.TypeIndex)),
            reader.GetString(SelectQueryColumns.MessageIndex),
            reader.GetString(SelectQueryColumns.UserIndex));
    }

    /// <summary>
    /// Maps a <see cref="LogEntry" /> object to a <see cref="SqlDataRecord" />.
    /// </summary>
    /// <param name="entry">A <see cref="LogEntry" /> object to map to a <see cref="SqlDataRecord" />.</param>
    /// <returns>A <see cref="SqlDataRecord" />.</returns>
    public SqlDataRecord ToRecord(LogEntry entry)
    {
        ValidationHelper.IsNotNull(entry, "entry");

        // A new record is made for each entry, and all records share the same metadata array.
        SqlDataRecord record = new SqlDataRecord(this.recordMetadata);

        // The DateTime is written as given, with no conversion to UTC.
        record.SetDateTime(this.logEntryTypeColumns.DateTimePosition, entry.DateTime);
        record.SetString(this.logEntryTypeColumns.ApplicationPosition, entry.Application);
        record.SetString(this.logEntryTypeColumns.SourcePosition, entry.Source);
        // Stored as TinyInt; for example, Warning becomes 2 and reads back as Warning.
        record.SetByte(this.logEntryTypeColumns.TypePosition, EventTypeToByte(entry.Type));
        record.SetString(this.logEntryTypeColumns.MessagePosition, entry.Message);
        record.SetString(this.logEntryTypeColumns.UserPosition, entry.User);

        return record;
    }

    /// <summary>
    /// Convert a <see cref="TraceEventType" /> to a byte.
    /// </summary>
    /// <param name="type">A <see cref="TraceEventType" />.</param>
    /// <returns>A byte.</returns>
    private static byte EventTypeToByte(TraceEventType type)
    {
        // The chain fixes codes 0 to 8 for Critical through Resume in this order; these are the
        // values held in the database, so reading and writing must keep agreeing on them.
        if (type == TraceEventType.Critical)
        {
            return 0;
        }

        if (type == TraceEventType.Error)
        {
            return 1;
        }

        if (type == TraceEventType.Warning)
        {
            return 2;
        }

        if (type == TraceEventType.Information)
        {
            return 3;
        }

        if (type == TraceEventType.Verbose)
        {
            return 4;
        }

        if (type == TraceEventType.Start)
        {
            return 5;
        }

        if (type == TraceEventType.Stop)
        {
            return 6;
        }

        if (type == TraceEventType.Suspend)
        {
            return 7;
        }

        if (type == TraceEventType.Resume)
        {
            return 8;
        }

        // Transfer, and any value not matched above, falls through to 9.
        return 9;
    }

    /// <summary>
    /// Convert a byte to a <see cref="TraceEventType" />.
    /// </summary>
    /// <param name="value">A byte.</param>
    /// <returns>A <see cref="TraceEventType" />.</returns>
    private static TraceEventType ByteToEventType(byte value)
    {
        // Inverse of EventTypeToByte for codes 0 to 8.
        if (value == 0)
        {
            return TraceEventType.Critical;
        }

        if (value == 1)
        {
            return TraceEventType.Error;
        }

        if (value == 2)
        {
            return TraceEventType.Warning;
        }

        if (value == 3)
        {
            return TraceEventType.Information;
        }

        if (value == 4)
        {
            return TraceEventType.Verbose;
        }

        if (value == 5)
        {
            return TraceEventType.Start;
        }

        if (value == 6)
        {
            return TraceEventType.Stop;
        }

        if (value == 7)
        {
            return TraceEventType.Suspend;
        }

        if (value == 8)
        {
            return TraceEventType.Resume;
        }

        // 9 and every larger byte up to 255 read back as Transfer, so each stored code maps to
        // some type.
        return TraceEventType.Transfer;
    }

    /// <summary>
    /// Builds the record metadata and remembers the index each column received.
    /// </summary>
    private sealed class LogEntryTypeColumns
    {
        private readonly int dateTimePosition;
        private readonly int applicationPosition;
        private readonly int sourcePosition;
        private readonly int typePosition;
        private readonly int messagePosition;
        private readonly int userPosition;

        public LogEntryTypeColumns(SqlLogTableDescription table, IList<SqlMetaData> recordMetadataList)
        {
            // The six calls run in this order, so the positions are 0 to 5 for DateTime,
            // Application, Source, Type, Message and User; DateTime2 and TinyInt get no length,
            // while the VarChar columns take their sizes from the table description.
            this.dateTimePosition = AddMetadata(recordMetadataList, table.DateTimeColumn, SqlDbType.DateTime2);
            this.applicationPosition = AddMetadata(recordMetadataList, table.ApplicationColumn, SqlDbType.VarChar, table.ApplicationColumnSize);
            this.sourcePosition = AddMetadata(recordMetadataList, table.SourceColumn, SqlDbType.VarChar, table.SourceColumnSize);
            this.typePosition = AddMetadata(recordMetadataList, table.TypeColumn, SqlDbType.TinyInt);
            this.messagePosition = AddMetadata(recordMetadataList, table.MessageColumn, SqlDbType.VarChar, table.MessageColumnSize);
            this.userPosition = AddMetadata(recordMetadataList, table.UserColumn, SqlDbType.VarChar, table.UserColumnSize);
        }

        public int DateTimePosition
        {
            get
            {
                return this.dateTimePosition;
            }
        }

        public int ApplicationPosition
        {
            get
            {
                return this.applicationPosition;
            }
        }

        public int SourcePosition
        {
            get
            {
                return this.sourcePosition;
            }
        }

        public int TypePosition
        {
            get
            {
                return this.typePosition;
            }
        }

        public int MessagePosition
        {
            get
            {
                return this.messagePosition;
            }
        }

        public int UserPosition
        {
            get
            {
                return this.userPosition;
            }
        }

        private static int AddMetadata(
            IList<SqlMetaData> recordMetadataList,
            string name,
            SqlDbType type,
            long? maxLength = null)
        {
            // A length is passed only when given, which here is for the VarChar columns.
            if (maxLength == null)
            {
                recordMetadataList.Add(new SqlMetaData(name, type));
            }
            else
            {
                recordMetadataList.Add(new SqlMetaData(name, type, maxLength.Value));
            }

            // The index of the item just added: the first call returns 0 and the sixth returns 5.
            return recordMetadataList.Count - 1;
        }
    }

    /// <summary>
    /// Ordinals of the columns in the select query, which lists them as DateTime, Application,
    /// Source, Type, Message, User; they match the metadata positions but are kept separate from
    /// them.
    /// </summary>
    private static class SelectQueryColumns
    {
        public const int DateTimeIndex = 0;
        public const int ApplicationIndex = 1;
        public const int SourceIndex = 2;
        public const int TypeIndex = 3;
        public const int MessageIndex = 4;
        public const int UserIndex = 5;
    }
}
