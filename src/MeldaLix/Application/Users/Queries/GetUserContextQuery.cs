/*
 * Returns the caller's context. The user comes from CurrentUsers.FindAsync (by number when UserId
 * is positive, the caller otherwise) together with its role name. Two further queries add the
 * organization name and the names of the modules the user can access. A user without an
 * organization or role gets null names, and no user gives NotFound.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Users.Queries;

/// <summary>The signed-in caller with role, organization and permissions (UserId 0: the caller of the token).</summary>
public record GetUserContextQuery : IRequest<Result<UserContextDto>>
{
    public int UserId { get; init; }
}

public record UserContextDto(
    Guid Id, int Number, string UserName, string Email, string FirstName, string LastName, UserStatus Status,
    Guid? OrganizationId, string? OrganizationName, Guid? RoleId, string? RoleName, List<string> Modules);

public class GetUserContextQueryHandler(IApplicationDbContext context, IUser currentUser) : IRequestHandler<GetUserContextQuery, Result<UserContextDto>>
{
    public async Task<Result<UserContextDto>> Handle(GetUserContextQuery request, CancellationToken ct)
    {
        var user = await CurrentUsers.FindAsync(context, currentUser, request.UserId, ct);
        if (user is null) return Result.NotFound("User not found.");
        var organization = await context.Organizations.Where(o => o.Id == user.OrganizationId).Select(o => o.Name).FirstOrDefaultAsync(ct);
        // Module names come from a separate query on UserModuleAccess, so the user entity needs no
        // access rows loaded.
        var modules = await context.UserModuleAccess.Where(a => a.UserId == user.Id).Select(a => a.Module!.Name).ToListAsync(ct);
        return new UserContextDto(user.Id, user.Number, user.UserName, user.Email, user.FirstName, user.LastName, user.Status,
            user.OrganizationId, organization, user.RoleId, user.Role?.Name, modules);
    }
}
