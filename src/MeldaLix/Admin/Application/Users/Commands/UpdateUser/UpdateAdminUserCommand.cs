/*
 * Finds a reachable admin user by Number, applies only the fields that were sent, then saves once.
 * The email must contain an '@' and be unused by any other user, compared case-insensitively; a
 * given role or organization must exist. Every check returns before SaveChangesAsync, so a failed
 * check saves nothing, although by the time the role and organization are checked the new email
 * has already been set on the tracked entity.
 */
using MeldaLix.Application.Users;
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Admin.Application.Users.Commands.UpdateUser;

/// <summary>Partial update of an admin user: only the fields given are changed.</summary>
public record UpdateAdminUserCommand : IRequest<Result<AdminUserDto>>
{
    public int AdminUserId { get; init; }
    public string? UserName { get; init; }
    public string? Email { get; init; }
    public string? FirstName { get; init; }
    public string? LastName { get; init; }
    public Guid? RoleId { get; init; }
    public Guid? OrganizationId { get; init; }
}

public class UpdateAdminUserCommandHandler(IApplicationDbContext context, IUser currentUser, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<UpdateAdminUserCommand, Result<AdminUserDto>>
{
    public async Task<Result<AdminUserDto>> Handle(UpdateAdminUserCommand request, CancellationToken ct)
    {
        var user = await (await CurrentUsers.ReachableAsync(context, currentUser, currentOrg, ct)).FirstOrDefaultAsync(u => u.Number == request.AdminUserId && u.IsAdminUser, ct);
        if (user is null) return Result.NotFound($"Admin user {request.AdminUserId} not found.");
        if (request.Email != null)
        {
            var email = request.Email.Trim();
            if (!email.Contains('@')) return Result.Error("A valid email is required.");
            // Compares lower-cased values and skips the user itself, so re-sending the user's own
            // email in another case is allowed.
            if (await context.Users.AnyAsync(u => u.Id != user.Id && u.Email.ToLower() == email.ToLower(), ct))
                return Result.Conflict($"A user with email '{email}' already exists.");
            user.Email = email;
        }
        if (request.RoleId.HasValue && !await context.Roles.AnyAsync(x => x.Id == request.RoleId, ct)) return Result.NotFound("Role not found.");
        if (request.OrganizationId.HasValue && !await context.Organizations.AnyAsync(o => o.Id == request.OrganizationId, ct))
            return Result.NotFound("Organization not found.");
        // A blank or whitespace UserName counts as absent, while FirstName and LastName below are
        // set even when empty, since only null keeps the old value.
        if (!string.IsNullOrWhiteSpace(request.UserName)) user.UserName = request.UserName.Trim();
        user.FirstName = request.FirstName ?? user.FirstName;
        user.LastName = request.LastName ?? user.LastName;
        user.RoleId = request.RoleId ?? user.RoleId;
        user.OrganizationId = request.OrganizationId ?? user.OrganizationId;
        await context.SaveChangesAsync(ct);
        return AdminUserDto.From(user, "updated");
    }
}
