using System.Globalization;

namespace FendaVia.Em2s;

/// <summary>
/// Formats strings with a named culture.
/// </summary>
public static class StringHelper
{
    /// <summary>
    /// Formats the string with the current culture.
    /// </summary>
    /// <param name="format">The composite format string.</param>
    /// <param name="args">The objects to format.</param>
    /// <returns>The formatted string.</returns>
    public static string FormatCurrentCulture(string format, params object[] args)
    {
        return string.Format(CultureInfo.CurrentCulture, format, args);
    }

    /// <summary>
    /// Formats the string with the current UI culture.
    /// </summary>
    /// <param name="format">The composite format string.</param>
    /// <param name="args">The objects to format.</param>
    /// <returns>The formatted string.</returns>
    public static string FormatCurrentUICulture(string format, params object[] args)
    {
        return string.Format(CultureInfo.CurrentUICulture, format, args);
    }

    /// <summary>
    /// Formats the string with the invariant culture.
    /// </summary>
    /// <param name="format">The composite format string.</param>
    /// <param name="args">The objects to format.</param>
    /// <returns>The formatted string.</returns>
    public static string FormatInvariantCulture(string format, params object[] args)
    {
        return string.Format(CultureInfo.InvariantCulture, format, args);
    }
}
