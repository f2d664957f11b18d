/*
 * Fetches one rule by Id, scoped to the caller's organization. The shared handler projects the
 * entity onto BundlingReductionRuleDto by matching property names, and throws NotFoundException
 * when no owned row has that Id.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.BundlingReductionRules.Queries.GetBundlingReductionRules;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.BundlingReductionRules.Queries.GetBundlingReductionRuleById;

public record GetBundlingReductionRuleByIdQuery(Guid Id) : IRequest<BundlingReductionRuleDto>, ICodeSetItemRequest;

public class GetBundlingReductionRuleByIdQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : GetCodeSetByIdHandler<GetBundlingReductionRuleByIdQuery, BundlingReductionRule, BundlingReductionRuleDto>(db, currentOrg);
