/*
 * Updates a CPT/HCPCS code. The command adds the target Id to the shared fields, and the empty
 * handler inherits all its work from UpdateCodeSetHandler for CptHcpcsCode.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.CptHcpcsCodes.Commands.UpdateCptHcpcsCode;

public record UpdateCptHcpcsCodeCommand : CptHcpcsCodeFields, IRequest, ICodeSetItemRequest
{
    public Guid Id { get; init; }
}

public class UpdateCptHcpcsCodeCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : UpdateCodeSetHandler<UpdateCptHcpcsCodeCommand, CptHcpcsCode>(db, currentOrg);
