using System.Configuration;

namespace FendaVia.Em2s;

/// <summary>
/// Reads sections of the application's configuration file.
/// </summary>
public static class ConfigurationSettingsHelper
{
    /// <summary>
    /// Gets the named section of the application's configuration file.
    /// </summary>
    /// <typeparam name="T">The type of the section.</typeparam>
    /// <param name="sectionName">The name of the section.</param>
    /// <returns>The section, or an empty section where the file has none.</returns>
    public static T GetSection<T>(string sectionName)
        where T : ConfigurationSection, new()
    {
        ValidationHelper.IsNotNullOrWhiteSpace(sectionName, "sectionName");

        return ConfigurationManager.GetSection(sectionName) as T ?? new T();
    }
}
