using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.Roles;

public static class CallerRoles
{
    /// <summary>The roles of the caller's organization (the token's), which the by-id role actions may touch.</summary>
    public static async Task<IQueryable<Role>> OfCallerAsync(IApplicationDbContext context, ICurrentOrganizationIdProvider currentOrg, CancellationToken ct)
    {
        var orgId = await currentOrg.GetCurrentOrganizationIdAsync(ct);
        return context.Roles.Where(r => orgId != null && r.OrganizationId == orgId);
    }
}
