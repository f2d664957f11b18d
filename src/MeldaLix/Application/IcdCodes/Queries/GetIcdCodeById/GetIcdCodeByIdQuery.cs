/*
 * Fetches one ICD code by Id as an IcdCodeDto. Lookup and mapping are left to the generic code-set
 * get-by-id handler, which gets the database context and the current-organization provider.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.IcdCodes.Queries.GetIcdCodes;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.IcdCodes.Queries.GetIcdCodeById;

public record GetIcdCodeByIdQuery(Guid Id) : IRequest<IcdCodeDto>, ICodeSetItemRequest;

public class GetIcdCodeByIdQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : GetCodeSetByIdHandler<GetIcdCodeByIdQuery, IcdCode, IcdCodeDto>(db, currentOrg);
