/*
 * Deletes a role by id, but only a role that belongs to the caller's organization. Any other id,
 * or a caller with no organization, gets NotFound.
 */
using MeldaLix.Application.Roles;
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Roles.Commands.DeleteRole;

/// <summary>Deletes a role with its permissions; its users keep no role.</summary>
public record DeleteRoleCommand(Guid Id) : IRequest<Result>;

public class DeleteRoleCommandHandler(IApplicationDbContext context, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<DeleteRoleCommand, Result>
{
    public async Task<Result> Handle(DeleteRoleCommand request, CancellationToken ct)
    {
        // Two awaits are needed: OfCallerAsync first resolves the organization and returns a
        // query, and FirstOrDefaultAsync then executes it.
        var role = await (await CallerRoles.OfCallerAsync(context, currentOrg, ct)).FirstOrDefaultAsync(r => r.Id == request.Id, ct);
        if (role is null) return Result.NotFound();
        context.Roles.Remove(role);
        await context.SaveChangesAsync(ct);
        return Result.Success();
    }
}
