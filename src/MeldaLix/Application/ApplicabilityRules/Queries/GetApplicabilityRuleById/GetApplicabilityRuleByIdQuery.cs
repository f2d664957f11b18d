/*
 * Reads one applicability rule by Id through the generic code-set by-id handler, which returns it
 * as an ApplicabilityRuleDto.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.ApplicabilityRules.Queries.GetApplicabilityRules;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.ApplicabilityRules.Queries.GetApplicabilityRuleById;

public record GetApplicabilityRuleByIdQuery(Guid Id) : IRequest<ApplicabilityRuleDto>, ICodeSetItemRequest;

public class GetApplicabilityRuleByIdQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : GetCodeSetByIdHandler<GetApplicabilityRuleByIdQuery, ApplicabilityRule, ApplicabilityRuleDto>(db, currentOrg);
