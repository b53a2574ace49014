using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s;

/// <summary>
/// Provides argument checks that throw when an argument does not hold.
/// </summary>
public static class ValidationHelper
{
    /// <summary>
    /// Throws an <see cref="ArgumentNullException" /> when the value is null.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <param name="parameterName">The name of the parameter that holds the value.</param>
    public static void IsNotNull(object value, string parameterName)
    {
        if (value is null)
        {
            throw new ArgumentNullException(parameterName);
        }
    }

    /// <summary>
    /// Throws when the value is null, empty or only white space.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <param name="parameterName">The name of the parameter that holds the value.</param>
    public static void IsNotNullOrWhiteSpace(string value, string parameterName)
    {
        IsNotNull(value, parameterName);
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException("The value cannot be empty or white space.", parameterName);
        }
    }

    /// <summary>
    /// Throws an <see cref="ArgumentOutOfRangeException" /> when the value is not a defined member of its enumeration.
    /// </summary>
    /// <typeparam name="T">The enumeration type.</typeparam>
    /// <param name="value">The value to check.</param>
    /// <param name="parameterName">The name of the parameter that holds the value.</param>
    public static void IsDefined<T>(T value, string parameterName)
        where T : struct, Enum
    {
        if (!Enum.IsDefined(value))
        {
            throw new ArgumentOutOfRangeException(parameterName, value, "The value is not defined.");
        }
    }

    /// <summary>
    /// Throws an <see cref="ArgumentException" /> when the value is not a UTC date and time.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <param name="parameterName">The name of the parameter that holds the value.</param>
    public static void IsUtcDateTime(DateTime value, string parameterName)
    {
        if (value.Kind != DateTimeKind.Utc)
        {
            throw new ArgumentException("The date and time must be UTC.", parameterName);
        }
    }

    /// <summary>
    /// Throws an <see cref="ArgumentOutOfRangeException" /> when the value is less than the minimum.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <param name="minimum">The smallest value allowed.</param>
    /// <param name="parameterName">The name of the parameter that holds the value.</param>
    public static void IsGreaterOrEqualThan(int value, int minimum, string parameterName)
    {
        if (value < minimum)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, StringHelper.FormatCurrentCulture("The value must be at least {0}.", minimum));
        }
    }

    /// <summary>
    /// Throws an exception of the given type when the condition is false.
    /// </summary>
    /// <typeparam name="T">The type of the exception to throw.</typeparam>
    /// <param name="condition">The condition that must be true.</param>
    /// <param name="name">The name of the condition.</param>
    public static void IsTrue<T>(bool condition, string name)
        where T : Exception
    {
        ContractReboot.Requires<T>(condition, StringHelper.FormatCurrentCulture("'{0}' must be true.", name));
    }

    /// <summary>
    /// Throws an exception of the given type when the condition is true.
    /// </summary>
    /// <typeparam name="T">The type of the exception to throw.</typeparam>
    /// <param name="condition">The condition that must be false.</param>
    /// <param name="name">The name of the condition.</param>
    public static void IsFalse<T>(bool condition, string name)
        where T : Exception
    {
        ContractReboot.Requires<T>(!condition, StringHelper.FormatCurrentCulture("'{0}' must be false.", name));
    }

    /// <summary>
    /// Throws when the sequence is null or holds a null item.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    /// <param name="items">The sequence to check.</param>
    /// <param name="parameterName">The name of the parameter that holds the sequence.</param>
    public static void AllItemsAreNotNull<T>(IEnumerable<T> items, string parameterName)
    {
        IsNotNull(items, parameterName);
        if (items.Any(item => item is null))
        {
            throw new ArgumentException("The sequence cannot hold a null item.", parameterName);
        }
    }
}
