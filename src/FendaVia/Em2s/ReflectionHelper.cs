using System;
using System.Linq;

namespace FendaVia.Em2s;

/// <summary>
/// Resolves types by name.
/// </summary>
public static class ReflectionHelper
{
    /// <summary>
    /// Gets the type with the specified full name from this assembly, else from the loaded assemblies.
    /// </summary>
    /// <param name="name">The full name of the type.</param>
    /// <param name="ignoreCase">true to ignore the case of the name; otherwise, false.</param>
    /// <returns>The type, or null when no assembly holds it.</returns>
    public static Type GetType(string name, bool ignoreCase)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(name, "name");

        return typeof(ReflectionHelper).Assembly.GetType(name, false, ignoreCase)
            ?? AppDomain.CurrentDomain.GetAssemblies()
                .Select(assembly => assembly.GetType(name, false, ignoreCase))
                .FirstOrDefault(type => type is not null);
    }
}
