using System;
using System.Collections.Generic;

namespace FendaVia.Em2s;

/// <summary>
/// Represents one page of the results of a search, with the count of all the results.
/// </summary>
/// <typeparam name="T">The type of the results.</typeparam>
public sealed class Page<T>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="Page{T}" /> class.
    /// </summary>
    /// <param name="items">The results on this page.</param>
    /// <param name="totalResults">The count of all the results of the search.</param>
    public Page(IReadOnlyList<T> items, int totalResults)
    {
        ValidationHelper.IsNotNull(items, "items");

        this.Items = items;
        this.TotalResults = totalResults;
    }

    /// <summary>
    /// Gets the results on this page.
    /// </summary>
    public IReadOnlyList<T> Items { get; }

    /// <summary>
    /// Gets the count of all the results of the search.
    /// </summary>
    public int TotalResults { get; }

    /// <summary>
    /// Creates a page with no results.
    /// </summary>
    /// <returns>A page with no results.</returns>
    public static Page<T> Empty()
    {
        return new Page<T>(Array.Empty<T>(), 0);
    }
}
