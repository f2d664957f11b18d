/*
 * Fetches one add-on code by Id through the generic code-set by-id handler, which returns it as an
 * AddOnCodeDto.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.AddOnCodes.Queries.GetAddOnCodes;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.AddOnCodes.Queries.GetAddOnCodeById;

public record GetAddOnCodeByIdQuery(Guid Id) : IRequest<AddOnCodeDto>, ICodeSetItemRequest;

public class GetAddOnCodeByIdQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : GetCodeSetByIdHandler<GetAddOnCodeByIdQuery, AddOnCode, AddOnCodeDto>(db, currentOrg);
