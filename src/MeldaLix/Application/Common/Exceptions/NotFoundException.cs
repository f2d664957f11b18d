/*
 * Signals a missing record; the two-argument form builds: Entity "name" (key) was not found.
 */
namespace MeldaLix.Application.Common.Exceptions;

public class NotFoundException : Exception
{
    public NotFoundException(string message)
        : base(message)
    {
    }

    public NotFoundException(string name, object key)
        : base($"Entity \"{name}\" ({key}) was not found.")
    {
    }
}
