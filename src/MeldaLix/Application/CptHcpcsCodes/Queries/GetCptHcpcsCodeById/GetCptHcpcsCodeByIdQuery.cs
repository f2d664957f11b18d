/*
 * Fetches one CPT/HCPCS code by id as a CptHcpcsCodeDto. The query marks itself as a single-item
 * request, and the empty handler inherits all its work from GetCodeSetByIdHandler.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.CptHcpcsCodes.Queries.GetCptHcpcsCodes;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.CptHcpcsCodes.Queries.GetCptHcpcsCodeById;

public record GetCptHcpcsCodeByIdQuery(Guid Id) : IRequest<CptHcpcsCodeDto>, ICodeSetItemRequest;

public class GetCptHcpcsCodeByIdQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : GetCodeSetByIdHandler<GetCptHcpcsCodeByIdQuery, CptHcpcsCode, CptHcpcsCodeDto>(db, currentOrg);
