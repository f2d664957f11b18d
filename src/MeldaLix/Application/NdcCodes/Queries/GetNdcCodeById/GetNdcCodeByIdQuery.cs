/*
 * Fetches one NDC code by id as an NdcCodeDto through the shared GetCodeSetByIdHandler, which also
 * receives the database and current organization.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.NdcCodes.Queries.GetNdcCodes;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.NdcCodes.Queries.GetNdcCodeById;

public record GetNdcCodeByIdQuery(Guid Id) : IRequest<NdcCodeDto>, ICodeSetItemRequest;

public class GetNdcCodeByIdQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : GetCodeSetByIdHandler<GetNdcCodeByIdQuery, NdcCode, NdcCodeDto>(db, currentOrg);
