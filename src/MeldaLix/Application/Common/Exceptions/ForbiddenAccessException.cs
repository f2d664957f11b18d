/*
 * An exception for a caller who is denied an action, with or without a message.
 */
namespace MeldaLix.Application.Common.Exceptions;

public class ForbiddenAccessException : Exception
{
    public ForbiddenAccessException()
        : base()
    {
    }

    public ForbiddenAccessException(string message)
        : base(message)
    {
    }
}
