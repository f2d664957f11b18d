/*
 * Finds the target among the users the caller can reach, makes the caller its manager and saves.
 * The lookup matches both the Number and whether the user is an admin, so the same number in the
 * other group is not found. Self-assignment and a caller id that does not parse as a GUID both get
 * the same error.
 */
using MeldaLix.Application.Users;
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Admin.Application.Users.Commands.AssignNewUserManager;

/// <summary>Makes the caller the manager of the user with this number.</summary>
public record AssignNewUserManagerCommand : IRequest<Result<AdminUserDto>>
{
    public int UserId { get; init; }
    /// <summary>
    /// Only the exact string "AdminUser" targets admin users; any other value, a different case
    /// included, targets non-admin users.
    /// </summary>
    public string TargetUserType { get; init; } = "AdminUser";
}

public class AssignNewUserManagerCommandHandler(IApplicationDbContext context, IUser currentUser, ICurrentOrganizationIdProvider currentOrg)
    : IRequestHandler<AssignNewUserManagerCommand, Result<AdminUserDto>>
{
    public async Task<Result<AdminUserDto>> Handle(AssignNewUserManagerCommand request, CancellationToken ct)
    {
        var admin = request.TargetUserType == "AdminUser";
        var user = await (await CurrentUsers.ReachableAsync(context, currentUser, currentOrg, ct)).FirstOrDefaultAsync(u => u.Number == request.UserId && u.IsAdminUser == admin, ct);
        if (user is null) return Result.NotFound($"{request.TargetUserType} {request.UserId} not found.");
        if (!Guid.TryParse(currentUser.Id, out var managerId) || managerId == user.Id)
            return Result.Error("A user cannot be their own manager.");
        user.ManagerId = managerId;
        await context.SaveChangesAsync(ct);
        return AdminUserDto.From(user, "manager assigned");
    }
}
