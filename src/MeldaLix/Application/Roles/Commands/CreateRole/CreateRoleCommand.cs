/*
 * Creates a role after checking that a name is present and trimming it. The role goes to the
 * request's organization, or to the caller's when the request gives none.
 */
using MediatR;
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.Roles.Commands.CreateRole;

/// <summary>Creates a role in the given organization, else the caller's.</summary>
public record CreateRoleCommand(string Name, string? Description, Guid? OrganizationId) : IRequest<Guid>;

public class CreateRoleCommandHandler(IApplicationDbContext context, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<CreateRoleCommand, Guid>
{
    public async Task<Guid> Handle(CreateRoleCommand request, CancellationToken ct)
    {
        // Unlike the update command, a blank name here throws ValidationException instead of
        // returning an invalid Result.
        if (string.IsNullOrWhiteSpace(request.Name)) throw new ValidationException("Name", "Role name is required.");
        var role = new Role
        {
            Name = request.Name.Trim(), Description = request.Description,
            OrganizationId = request.OrganizationId ?? await currentOrg.GetCurrentOrganizationIdAsync(ct)
        };
        context.Roles.Add(role);
        await context.SaveChangesAsync(ct);
        return role.Id;
    }
}
