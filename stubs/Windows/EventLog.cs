// Stand-in for the Windows event log (System.Diagnostics.EventLog), which throws
// PlatformNotSupportedException off Windows. It holds only the members the library calls, and
// writes each entry as one line to standard error: log, source, type and message.
using System.Collections.Generic;

namespace System.Diagnostics;

/// <summary>
/// The type of an event log entry.
/// </summary>
public enum EventLogEntryType
{
    /// <summary>An error.</summary>
    Error = 1,
}

/// <summary>
/// Writes entries of a source to a log, here as lines on standard error.
/// </summary>
public sealed class EventLog
{
    private static readonly HashSet<string> Sources = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    private readonly string logName;
    private readonly string source;

    /// <summary>
    /// Initializes a new instance of the <see cref="EventLog" /> class that writes entries of the source to the log.
    /// </summary>
    /// <param name="logName">The name of the log.</param>
    /// <param name="machineName">The machine of the log; this stand-in has only this one.</param>
    /// <param name="source">The source of the entries.</param>
    public EventLog(string logName, string machineName, string source)
    {
        this.logName = logName;
        this.source = source;
    }

    /// <summary>
    /// Gets a value indicating whether entries have been written under the source.
    /// </summary>
    /// <param name="source">The source.</param>
    /// <returns>true when the source is known; otherwise, false.</returns>
    public static bool SourceExists(string source)
    {
        lock (Sources)
        {
            return Sources.Contains(source);
        }
    }

    /// <summary>
    /// Writes an entry of the source.
    /// </summary>
    /// <param name="source">The source of the entry.</param>
    /// <param name="message">The message.</param>
    /// <param name="type">The type of the entry.</param>
    public static void WriteEntry(string source, string message, EventLogEntryType type)
    {
        Write("Application", source, message, type);
    }

    /// <summary>
    /// Writes an entry of this instance's source to its log.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="type">The type of the entry.</param>
    public void WriteEntry(string message, EventLogEntryType type)
    {
        Write(this.logName, this.source, message, type);
    }

    private static void Write(string log, string source, string message, EventLogEntryType type)
    {
        lock (Sources)
        {
            Sources.Add(source);
        }

        Console.Error.WriteLine("{0}, {1}, {2}, {3}", log, source, type, message);
    }
}
