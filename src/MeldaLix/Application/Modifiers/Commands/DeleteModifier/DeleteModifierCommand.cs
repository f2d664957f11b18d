/*
 * Deletes a modifier by id through the shared DeleteCodeSetHandler, with ICodeSetItemRequest
 * exposing the Id to that generic handler.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.Modifiers.Commands.DeleteModifier;

public record DeleteModifierCommand(Guid Id) : IRequest, ICodeSetItemRequest;

public class DeleteModifierCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : DeleteCodeSetHandler<DeleteModifierCommand, Modifier>(db, currentOrg);
