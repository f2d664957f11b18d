/*
 * Pages roles whose OrganizationId equals the requested one, ordered by name, each with its user
 * count.
 */
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;

namespace MeldaLix.Application.Roles.Queries.GetRoles;

public record RoleDto(Guid Id, string Name, string? Description, Guid? OrganizationId, int UserCount, DateTime CreatedAt);

public record GetRolesQuery(Guid? OrganizationId, int PageNumber, int PageSize) : IRequest<PaginatedList<RoleDto>>;

public class GetRolesQueryHandler(IApplicationDbContext context) : IRequestHandler<GetRolesQuery, PaginatedList<RoleDto>>
{
    public Task<PaginatedList<RoleDto>> Handle(GetRolesQuery request, CancellationToken ct) =>
        PaginatedList<RoleDto>.CreateAsync(context.Roles.Where(r => r.OrganizationId == request.OrganizationId).OrderBy(r => r.Name)
            .Select(r => new RoleDto(r.Id, r.Name, r.Description, r.OrganizationId, context.Users.Count(u => u.RoleId == r.Id), r.CreatedAt)),
            request.PageNumber, request.PageSize, ct);
}
