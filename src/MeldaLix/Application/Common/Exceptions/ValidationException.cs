/*
 * Carries validation failures as field names mapped to their messages, under one fixed exception
 * message.
 */
namespace MeldaLix.Application.Common.Exceptions;

public class ValidationException : Exception
{
    public ValidationException()
        : base("One or more validation failures have occurred.")
    {
        Errors = new Dictionary<string, string[]>();
    }

    public ValidationException(IDictionary<string, string[]> errors)
        : this()
    {
        // this() first sets an empty dictionary, which is then replaced by the given one, kept by
        // reference.
        Errors = errors;
    }

    /// <summary>
    /// Wraps one message as a one-entry dictionary, as SaveColumnPreferences does for TableKey.
    /// </summary>
    public ValidationException(string propertyName, string message)
        : this(new Dictionary<string, string[]> { [propertyName] = new[] { message } })
    {
    }

    public IDictionary<string, string[]> Errors { get; }
}
