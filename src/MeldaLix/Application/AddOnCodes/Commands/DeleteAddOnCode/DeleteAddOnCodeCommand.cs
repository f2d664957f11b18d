/*
 * Plugs the add-on code entity into the generic code-set delete handler; the command carries only
 * the Id, through ICodeSetItemRequest.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.AddOnCodes.Commands.DeleteAddOnCode;

public record DeleteAddOnCodeCommand(Guid Id) : IRequest, ICodeSetItemRequest;

public class DeleteAddOnCodeCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : DeleteCodeSetHandler<DeleteAddOnCodeCommand, AddOnCode>(db, currentOrg);
