/*
 * Adds the target Id to the add-on code fields and lets the generic code-set update handler apply
 * them to that record.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.AddOnCodes.Commands.UpdateAddOnCode;

public record UpdateAddOnCodeCommand : AddOnCodeFields, IRequest, ICodeSetItemRequest
{
    public Guid Id { get; init; }
}

public class UpdateAddOnCodeCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : UpdateCodeSetHandler<UpdateAddOnCodeCommand, AddOnCode>(db, currentOrg);
