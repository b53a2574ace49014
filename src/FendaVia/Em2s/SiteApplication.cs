namespace FendaVia.Em2s;

/// <summary>
/// Represents a site of the application.
/// </summary>
public class SiteApplication
{
    /// <summary>
    /// Gets or sets the name of the site.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the site is new, that is, not saved yet.
    /// </summary>
    public bool IsNew { get; set; }
}
