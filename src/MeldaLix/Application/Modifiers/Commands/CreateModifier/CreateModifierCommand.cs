/*
 * Creates a modifier: the command is just ModifierFields, handed to the shared
 * CreateCodeSetHandler, which answers with a Guid and receives the database and current
 * organization.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.Modifiers.Commands.CreateModifier;

public record CreateModifierCommand : ModifierFields, IRequest<Guid>;

public class CreateModifierCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : CreateCodeSetHandler<CreateModifierCommand, Modifier>(db, currentOrg);
