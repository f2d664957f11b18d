using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Users;

public static class CurrentUsers
{
    /// <summary>
    /// The user of a numeric id; 0 (what BaseApiController.GetUserId gives for the Guid ids of the token) names the caller.
    /// </summary>
    public static Task<User?> FindAsync(IApplicationDbContext context, IUser currentUser, int number, CancellationToken ct)
    {
        if (number > 0) return context.Users.Include(u => u.Role).FirstOrDefaultAsync(u => u.Number == number, ct);
        return Guid.TryParse(currentUser.Id, out var id)
            ? context.Users.Include(u => u.Role).FirstOrDefaultAsync(u => u.Id == id, ct)
            : Task.FromResult<User?>(null);
    }

    /// <summary>
    /// The users a caller may act on by id: the caller and the users of the caller's organization (the token's).
    /// </summary>
    public static async Task<IQueryable<User>> ReachableAsync(IApplicationDbContext context, IUser currentUser,
        ICurrentOrganizationIdProvider currentOrg, CancellationToken ct)
    {
        var orgId = await currentOrg.GetCurrentOrganizationIdAsync(ct);
        Guid? callerId = Guid.TryParse(currentUser.Id, out var id) ? id : null;
        return context.Users.Where(u => u.Id == callerId || (orgId != null && u.OrganizationId == orgId));
    }
}
