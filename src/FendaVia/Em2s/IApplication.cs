namespace FendaVia.Em2s;

/// <summary>
/// Represents the application that hosts the library; the library's caller implements it.
/// </summary>
public interface IApplication
{
    /// <summary>
    /// Gets the service of the specified type.
    /// </summary>
    /// <typeparam name="T">The type of the service.</typeparam>
    /// <returns>The service, or null when none is registered.</returns>
    T TryGetService<T>()
        where T : class;
}
