using System.Collections.Generic;

namespace FendaVia.Em2s;

/// <summary>
/// Provides extensions that make sequences.
/// </summary>
public static class EnumerableExtensions
{
    /// <summary>
    /// Makes a sequence that holds the item alone.
    /// </summary>
    /// <typeparam name="T">The type of the item.</typeparam>
    /// <param name="item">The item.</param>
    /// <returns>A sequence of one item.</returns>
    public static IEnumerable<T> AsEnumerable<T>(this T item)
    {
        return new[] { item };
    }
}
