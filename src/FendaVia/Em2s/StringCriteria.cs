namespace FendaVia.Em2s;

/// <summary>
/// Represents the criteria that a string matches when it equals a value.
/// </summary>
public sealed class StringCriteria
{
    /// <summary>
    /// Initializes a new instance of the <see cref="StringCriteria" /> class.
    /// </summary>
    /// <param name="value">The value that a matching string equals.</param>
    public StringCriteria(string value)
    {
        ValidationHelper.IsNotNull(value, "value");

        this.Value = value;
    }

    /// <summary>
    /// Gets the value that a matching string equals.
    /// </summary>
    public string Value { get; }
}
