/*
 * Reads one user's details, restricted to the users the caller may reach. The user is projected
 * straight into the query through ToDto, so no User entity is loaded; an unknown id or one outside
 * the reachable set gives NotFound.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Users.Queries.GetUserDetail;

public record GetUserDetailQuery(Guid Id) : IRequest<Result<UserDetailDto>>;

public class GetUserDetailQueryHandler(IApplicationDbContext context, IUser currentUser, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<GetUserDetailQuery, Result<UserDetailDto>>
{
    public async Task<Result<UserDetailDto>> Handle(GetUserDetailQuery request, CancellationToken ct)
    {
        // ToDto is an expression tree, so EF translates it into the query, role name and module id
        // list included; GetUsersQueryHandler reuses the same projection.
        var dto = await (await CurrentUsers.ReachableAsync(context, currentUser, currentOrg, ct)).Where(u => u.Id == request.Id).Select(ToDto).FirstOrDefaultAsync(ct);
        return dto is null ? Result.NotFound() : dto;
    }

    /// <summary>Projection shared with the legacy read by number.</summary>
    public static readonly System.Linq.Expressions.Expression<Func<User, UserDetailDto>> ToDto = u => new UserDetailDto
    {
        Id = u.Id, Number = u.Number, UserName = u.UserName, Email = u.Email, FirstName = u.FirstName, LastName = u.LastName,
        Status = u.Status, OrganizationId = u.OrganizationId, RoleId = u.RoleId, RoleName = u.Role != null ? u.Role.Name : null,
        ModuleIds = u.ModuleAccess.Select(a => a.ModuleId).ToList(), IsAdminUser = u.IsAdminUser, CreatedBy = u.CreatedBy,
        CreatedAt = u.CreatedAt, Phone = u.Phone, ProfilePictureUrl = u.ProfilePictureUrl, ManagerId = u.ManagerId
    };
}
