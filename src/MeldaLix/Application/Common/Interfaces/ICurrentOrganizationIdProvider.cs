/*
 * Looks up the current organization id asynchronously; the result may be null.
 */
namespace MeldaLix.Application.Common.Interfaces;

public interface ICurrentOrganizationIdProvider
{
    Task<Guid?> GetCurrentOrganizationIdAsync(CancellationToken cancellationToken = default);
}
