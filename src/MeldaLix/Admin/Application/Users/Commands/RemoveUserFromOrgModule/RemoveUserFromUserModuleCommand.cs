/*
 * Finds the access row linking a reachable user, by Number, to a module, by Number, then removes
 * it and saves. Any miss, whether the user is out of reach, unknown, or lacks the module, gives
 * the same NotFound.
 */
using MeldaLix.Application.Users;
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Admin.Application.Users.Commands.RemoveUserFromOrgModule;

/// <summary>Takes a module (by number) away from a user (by number).</summary>
public record RemoveUserFromUserModuleCommand : IRequest<Result>
{
    public int UserId { get; init; }
    public int ModuleId { get; init; }
}

public class RemoveUserFromUserModuleCommandHandler(IApplicationDbContext context, IUser currentUser, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<RemoveUserFromUserModuleCommand, Result>
{
    public async Task<Result> Handle(RemoveUserFromUserModuleCommand request, CancellationToken ct)
    {
        var users = await CurrentUsers.ReachableAsync(context, currentUser, currentOrg, ct);
        var access = await context.UserModuleAccess.FirstOrDefaultAsync(
            a => users.Any(u => u.Id == a.UserId && u.Number == request.UserId) && a.Module!.Number == request.ModuleId, ct);
        if (access is null) return Result.NotFound("The user has no access to this module.");
        context.UserModuleAccess.Remove(access);
        await context.SaveChangesAsync(ct);
        return Result.Success();
    }
}
