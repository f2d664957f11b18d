/*
 * Creates a CPT/HCPCS code from the shared fields and returns its new id. The empty handler
 * inherits all its work from CreateCodeSetHandler for CptHcpcsCode.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.CptHcpcsCodes.Commands.CreateCptHcpcsCode;

public record CreateCptHcpcsCodeCommand : CptHcpcsCodeFields, IRequest<Guid>;

public class CreateCptHcpcsCodeCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : CreateCodeSetHandler<CreateCptHcpcsCodeCommand, CptHcpcsCode>(db, currentOrg);
