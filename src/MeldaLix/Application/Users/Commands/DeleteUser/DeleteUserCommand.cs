/*
 * Deletes a user by id, searching only the users the caller may reach (the caller and the caller's
 * organization), so an id outside that set gives NotFound just like an unknown id.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Users.Commands.DeleteUser;

public record DeleteUserCommand(Guid Id) : IRequest<Result>;

public class DeleteUserCommandHandler(IApplicationDbContext context, IUser currentUser, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<DeleteUserCommand, Result>
{
    public async Task<Result> Handle(DeleteUserCommand request, CancellationToken ct)
    {
        var user = await (await CurrentUsers.ReachableAsync(context, currentUser, currentOrg, ct)).FirstOrDefaultAsync(u => u.Id == request.Id, ct);
        if (user is null) return Result.NotFound();
        context.Users.Remove(user);
        await context.SaveChangesAsync(ct);
        return Result.Success();
    }
}
