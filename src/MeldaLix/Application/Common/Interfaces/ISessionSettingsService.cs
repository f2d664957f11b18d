/*
 * Gives one user's inactivity timeout in whole minutes.
 */
namespace MeldaLix.Application.Common.Interfaces;

public interface ISessionSettingsService
{
    Task<int> GetInactivityTimeoutMinutesAsync(Guid userId, CancellationToken cancellationToken = default);
}
