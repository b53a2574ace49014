using System;

namespace FendaVia.Em2s;

/// <summary>
/// Checks preconditions, throwing an exception of a chosen type when one does not hold.
/// </summary>
public static class ContractReboot
{
    /// <summary>
    /// Throws an exception of type <typeparamref name="T" /> with the message when the condition is false.
    /// </summary>
    /// <typeparam name="T">The type of the exception to throw.</typeparam>
    /// <param name="condition">The condition that must be true.</param>
    /// <param name="message">The message of the exception, or null for its default message.</param>
    public static void Requires<T>(bool condition, string message)
        where T : Exception
    {
        if (!condition)
        {
            throw (T)Activator.CreateInstance(typeof(T), message);
        }
    }
}
