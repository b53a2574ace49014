using System;

namespace FendaVia.Em2s.Data;

/// <summary>
/// Names the database version that a component needs for an application's schema.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequiredDatabaseVersionAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RequiredDatabaseVersionAttribute" /> class.
    /// </summary>
    /// <param name="applicationName">The name of the application whose schema is versioned.</param>
    /// <param name="version">The lowest database version that the component works with.</param>
    public RequiredDatabaseVersionAttribute(string applicationName, string version)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(applicationName, "applicationName");
        ValidationHelper.IsNotNullOrWhiteSpace(version, "version");

        this.ApplicationName = applicationName;
        this.Version = Version.Parse(version);
    }

    /// <summary>
    /// Gets the name of the application whose schema is versioned.
    /// </summary>
    public string ApplicationName { get; }

    /// <summary>
    /// Gets the lowest database version that the component works with.
    /// </summary>
    public Version Version { get; }
}
