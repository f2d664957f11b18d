/*
 * Looks the target up among the users the caller can reach, removes it and saves, returning the
 * number it was given. TargetUserType defaults to "User", so without it only non-admin users
 * match.
 */
using MeldaLix.Application.Users;
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Admin.Application.Users.Commands.DeleteUser;

/// <summary>Deletes by number an admin user (TargetUserType "AdminUser") or another user ("User").</summary>
public record DeleteUserCommand : IRequest<Result<int>>
{
    public int UserId { get; init; }
    public string TargetUserType { get; init; } = "User";
}

public class DeleteUserCommandHandler(IApplicationDbContext context, IUser currentUser, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<DeleteUserCommand, Result<int>>
{
    public async Task<Result<int>> Handle(DeleteUserCommand request, CancellationToken ct)
    {
        // Only the exact string "AdminUser" selects admin users; every other value, misspelled
        // ones included, selects non-admin users.
        var admin = request.TargetUserType == "AdminUser";
        var user = await (await CurrentUsers.ReachableAsync(context, currentUser, currentOrg, ct)).FirstOrDefaultAsync(u => u.Number == request.UserId && u.IsAdminUser == admin, ct);
        if (user is null) return Result.NotFound($"{request.TargetUserType} {request.UserId} not found.");
        context.Users.Remove(user);
        await context.SaveChangesAsync(ct);
        // Echoes the request's number rather than a value read back from the store.
        return request.UserId;
    }
}
