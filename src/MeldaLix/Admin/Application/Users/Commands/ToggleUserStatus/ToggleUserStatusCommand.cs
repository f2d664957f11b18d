/*
 * Finds a reachable admin user by Number, flips its status and saves, returning the updated user.
 */
using MeldaLix.Application.Users;
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Admin.Application.Users.Commands.ToggleUserStatus;

/// <summary>Flips an admin user between Active and Suspended; a Status sent along is ignored.</summary>
public record ToggleUserStatusCommand : IRequest<Result<AdminUserDto>>
{
    public int AdminUserId { get; init; }
    /// <summary>
    /// Not read by the handler; the new status depends only on the current one.
    /// </summary>
    public UserStatus? Status { get; init; }
}

public class ToggleUserStatusCommandHandler(IApplicationDbContext context, IUser currentUser, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<ToggleUserStatusCommand, Result<AdminUserDto>>
{
    public async Task<Result<AdminUserDto>> Handle(ToggleUserStatusCommand request, CancellationToken ct)
    {
        // Only admin users match; a non-admin with this number gives NotFound.
        var user = await (await CurrentUsers.ReachableAsync(context, currentUser, currentOrg, ct)).FirstOrDefaultAsync(u => u.Number == request.AdminUserId && u.IsAdminUser, ct);
        if (user is null) return Result.NotFound($"Admin user {request.AdminUserId} not found.");
        // Active becomes Suspended; every other status, not only Suspended, becomes Active.
        user.Status = user.Status == UserStatus.Active ? UserStatus.Suspended : UserStatus.Active;
        await context.SaveChangesAsync(ct);
        return AdminUserDto.From(user, "updated");
    }
}
