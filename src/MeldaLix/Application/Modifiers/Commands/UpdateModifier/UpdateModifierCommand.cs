/*
 * Updates a modifier: the command adds an Id to ModifierFields and implements ICodeSetItemRequest,
 * so the shared UpdateCodeSetHandler can address the Modifier.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.Modifiers.Commands.UpdateModifier;

public record UpdateModifierCommand : ModifierFields, IRequest, ICodeSetItemRequest
{
    public Guid Id { get; init; }
}

public class UpdateModifierCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : UpdateCodeSetHandler<UpdateModifierCommand, Modifier>(db, currentOrg);
