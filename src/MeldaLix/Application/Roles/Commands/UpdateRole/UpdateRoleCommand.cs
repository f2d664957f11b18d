/*
 * Renames a role and replaces its description, limited to roles of the caller's organization.
 */
using MeldaLix.Application.Roles;
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Roles.Commands.UpdateRole;

public record UpdateRoleCommand(Guid Id, string Name, string? Description) : IRequest<Result>;

public class UpdateRoleCommandHandler(IApplicationDbContext context, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<UpdateRoleCommand, Result>
{
    public async Task<Result> Handle(UpdateRoleCommand request, CancellationToken ct)
    {
        // The ownership lookup comes before name validation, so an unknown or foreign id reports
        // NotFound even when the name is also blank.
        var role = await (await CallerRoles.OfCallerAsync(context, currentOrg, ct)).FirstOrDefaultAsync(r => r.Id == request.Id, ct);
        if (role is null) return Result.NotFound();
        if (string.IsNullOrWhiteSpace(request.Name)) return Result.Invalid(new ValidationError("Name", "Role name is required."));
        role.Name = request.Name.Trim();
        // The description is replaced as given, so a null clears it.
        role.Description = request.Description;
        await context.SaveChangesAsync(ct);
        return Result.Success();
    }
}
