using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.Services;

/// <summary>
/// Serves InactivityMiddleware: the timeout is the organization's security setting, and the last
/// access is stamped on the user row. With the organization's daily session reset on, a last access
/// on an earlier (UTC) day also ends the session, with or without a timeout (none is then the longest one).
/// </summary>
public class SessionActivityService : ISessionSettingsService, IUserLastAccessService
{
    private readonly IApplicationDbContext _context;

    public SessionActivityService(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<int> GetInactivityTimeoutMinutesAsync(Guid userId, CancellationToken cancellationToken = default)
    {
        return await _context.Users
            .Where(u => u.Id == userId && u.Organization != null)
            .Select(u => u.Organization!.InactivityTimeoutMinutes > 0 || !u.Organization.DailySessionResetEnabled
                ? u.Organization.InactivityTimeoutMinutes : int.MaxValue)
            .FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<InactivityCheckResult> CheckAndUpdateLastAccessAsync(Guid userId, int timeoutMinutes, CancellationToken cancellationToken = default)
    {
        var user = await _context.Users.Include(u => u.Organization).FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        if (user is null)
            return InactivityCheckResult.SessionInvalid;

        var now = DateTime.UtcNow;
        if (user.LastAccessAt.HasValue && (now - user.LastAccessAt.Value > TimeSpan.FromMinutes(timeoutMinutes)
            || user.Organization?.DailySessionResetEnabled == true && user.LastAccessAt.Value.Date < now.Date))
            return InactivityCheckResult.SessionInvalid;

        user.LastAccessAt = now;
        await _context.SaveChangesAsync(cancellationToken);
        return InactivityCheckResult.Active;
    }
}
