/*
 * Ends a user's sessions by stamping SessionsRevokedAt with the current UTC time and saving. The
 * user comes from CurrentUsers.FindAsync, which looks up by number when UserId is positive and
 * takes the caller otherwise, negative values included; no user gives NotFound.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Application.Users.Commands.ForceLogoutUser;

/// <summary>Ends every session of the user (UserId 0: the caller).</summary>
public record ForceLogoutUserCommand : IRequest<Result>
{
    public int UserId { get; init; }
}

public class ForceLogoutUserCommandHandler(IApplicationDbContext context, IUser currentUser) : IRequestHandler<ForceLogoutUserCommand, Result>
{
    public async Task<Result> Handle(ForceLogoutUserCommand request, CancellationToken ct)
    {
        var user = await CurrentUsers.FindAsync(context, currentUser, request.UserId, ct);
        if (user is null) return Result.NotFound("User not found.");
        user.SessionsRevokedAt = DateTime.UtcNow;
        await context.SaveChangesAsync(ct);
        return Result.Success();
    }
}
