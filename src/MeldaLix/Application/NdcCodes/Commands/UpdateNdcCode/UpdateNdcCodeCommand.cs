/*
 * Updates an NDC code: the command adds an Id to NdcCodeFields and implements ICodeSetItemRequest,
 * so the shared UpdateCodeSetHandler can address the NdcCode.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.NdcCodes.Commands.UpdateNdcCode;

public record UpdateNdcCodeCommand : NdcCodeFields, IRequest, ICodeSetItemRequest
{
    public Guid Id { get; init; }
}

public class UpdateNdcCodeCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : UpdateCodeSetHandler<UpdateNdcCodeCommand, NdcCode>(db, currentOrg);
