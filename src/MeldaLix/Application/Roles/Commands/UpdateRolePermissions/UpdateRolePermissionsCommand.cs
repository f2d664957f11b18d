/*
 * Replaces the full permission set of a role in the caller's organization. The handler loads the
 * role with its current permissions and collapses the incoming items to one per module. It checks
 * that every module id exists and every visibility level is allowed. Then it removes the old rows
 * and adds the new ones in one save.
 */
using MeldaLix.Application.Roles;
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Roles.Commands.UpdateRolePermissions;

public record PermissionItemDto(Guid ModuleId, bool CanView, bool CanCreate, bool CanUpdate, bool CanDelete, string VisibilityLevel);

/// <summary>Replaces all permissions of a role, one row per module.</summary>
public record UpdateRolePermissionsCommand(Guid RoleId, List<PermissionItemDto> Permissions) : IRequest<Result>;

public class UpdateRolePermissionsCommandHandler(IApplicationDbContext context, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<UpdateRolePermissionsCommand, Result>
{
    public async Task<Result> Handle(UpdateRolePermissionsCommand request, CancellationToken ct)
    {
        // Include loads the current permissions so that RemoveRange below can delete them.
        var role = await (await CallerRoles.OfCallerAsync(context, currentOrg, ct)).Include(r => r.Permissions).FirstOrDefaultAsync(r => r.Id == request.RoleId, ct);
        if (role is null) return Result.NotFound();
        // Items with the same module id collapse to the last one. For example, two items for one
        // module, the first with CanView true and the second with CanView false, store CanView
        // false.
        var items = request.Permissions.GroupBy(p => p.ModuleId).Select(g => g.Last()).ToList();
        var moduleIds = items.Select(p => p.ModuleId).ToList();
        // Items are distinct by module, so the count of matching modules equals items.Count only
        // when every id exists; one unknown id leaves it one short.
        if (await context.Modules.CountAsync(m => moduleIds.Contains(m.Id), ct) != items.Count)
            return Result.Invalid(new ValidationError("Permissions", "Unknown module id."));
        if (items.Any(p => !RolePermission.VisibilityLevels.Contains(p.VisibilityLevel)))
            return Result.Invalid(new ValidationError("VisibilityLevel", "VisibilityLevel must be Own, Team or Organization."));

        // An empty Permissions list passes both checks and leaves the role with no permissions.
        context.RolePermissions.RemoveRange(role.Permissions);
        context.RolePermissions.AddRange(items.Select(p => new RolePermission
        {
            RoleId = role.Id, ModuleId = p.ModuleId, CanView = p.CanView, CanCreate = p.CanCreate, CanUpdate = p.CanUpdate,
            CanDelete = p.CanDelete, VisibilityLevel = p.VisibilityLevel
        }));
        await context.SaveChangesAsync(ct);
        return Result.Success();
    }
}
