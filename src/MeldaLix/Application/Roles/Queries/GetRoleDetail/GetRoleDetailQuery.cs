/*
 * Returns one role of the caller's organization with its permissions. The permissions come from
 * GetPermissionsByRoleIdQuery, which is sent through the mediator only after the role is found.
 */
using MeldaLix.Application.Roles;
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Permissions.Queries.GetPermissionsByRoleId;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Roles.Queries.GetRoleDetail;

public record RoleDetailDto(Guid Id, string Name, string? Description, Guid? OrganizationId, List<PermissionDto> Permissions);

public record GetRoleDetailQuery(Guid Id) : IRequest<Result<RoleDetailDto>>;

public class GetRoleDetailQueryHandler(IApplicationDbContext context, ISender sender, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<GetRoleDetailQuery, Result<RoleDetailDto>>
{
    public async Task<Result<RoleDetailDto>> Handle(GetRoleDetailQuery request, CancellationToken ct)
    {
        // AsNoTracking is used because the role is only read, never changed, in this handler.
        var role = await (await CallerRoles.OfCallerAsync(context, currentOrg, ct)).AsNoTracking().FirstOrDefaultAsync(r => r.Id == request.Id, ct);
        if (role is null) return Result.NotFound();
        // The permission query is only reached for roles that passed the caller-organization
        // filter above.
        var permissions = await sender.Send(new GetPermissionsByRoleIdQuery(role.Id), ct);
        return new RoleDetailDto(role.Id, role.Name, role.Description, role.OrganizationId, permissions.Value);
    }
}
