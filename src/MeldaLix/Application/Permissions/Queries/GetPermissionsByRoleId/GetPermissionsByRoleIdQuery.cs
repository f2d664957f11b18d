/*
 * Returns the permission grid for one role: every module in module-number order, paired with the
 * role's flags for it. The role must be one of those CallerRoles returns for the caller, otherwise
 * NotFound is returned before any permission rows are read.
 */
using MeldaLix.Application.Roles;
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Permissions.Queries.GetPermissionsByRoleId;

public record PermissionDto(Guid ModuleId, int ModuleNumber, string ModuleName, bool CanView, bool CanCreate, bool CanUpdate, bool CanDelete, string VisibilityLevel);

/// <summary>Every module with the role's flags on it (all false where the role has no row).</summary>
public record GetPermissionsByRoleIdQuery(Guid RoleId) : IRequest<Result<List<PermissionDto>>>;

public class GetPermissionsByRoleIdQueryHandler(IApplicationDbContext context, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<GetPermissionsByRoleIdQuery, Result<List<PermissionDto>>>
{
    public async Task<Result<List<PermissionDto>>> Handle(GetPermissionsByRoleIdQuery request, CancellationToken ct)
    {
        if (!await (await CallerRoles.OfCallerAsync(context, currentOrg, ct)).AnyAsync(r => r.Id == request.RoleId, ct)) return Result.NotFound();
        var rows = await context.RolePermissions.AsNoTracking().Where(p => p.RoleId == request.RoleId).ToListAsync(ct);
        var modules = await context.Modules.AsNoTracking().OrderBy(m => m.Number).ToListAsync(ct);
        // The pairing runs in memory over the two loaded lists, with one scan of the rows per
        // module. A module without a row for the role also gets visibility "Team".
        return modules.Select(m => rows.FirstOrDefault(p => p.ModuleId == m.Id) is { } p
            ? new PermissionDto(m.Id, m.Number, m.Name, p.CanView, p.CanCreate, p.CanUpdate, p.CanDelete, p.VisibilityLevel)
            : new PermissionDto(m.Id, m.Number, m.Name, false, false, false, false, "Team")).ToList();
    }
}
