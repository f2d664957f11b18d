/*
 * Checks a user's last access against a timeout in minutes and answers Active or SessionInvalid.
 */
namespace MeldaLix.Application.Common.Interfaces;

public enum InactivityCheckResult
{
    Active,
    SessionInvalid
}

public interface IUserLastAccessService
{
    Task<InactivityCheckResult> CheckAndUpdateLastAccessAsync(Guid userId, int timeoutMinutes, CancellationToken cancellationToken = default);
}
