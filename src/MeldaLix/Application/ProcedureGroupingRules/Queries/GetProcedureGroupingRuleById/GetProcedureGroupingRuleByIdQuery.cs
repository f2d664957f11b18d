/*
 * Fetches one procedure grouping rule through the shared GetCodeSetByIdHandler and returns it as
 * the ProcedureGroupingRuleDto of the list query.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.ProcedureGroupingRules.Queries.GetProcedureGroupingRules;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.ProcedureGroupingRules.Queries.GetProcedureGroupingRuleById;

/// <summary>
/// ICodeSetItemRequest gives the shared handler access to the requested Id.
/// </summary>
public record GetProcedureGroupingRuleByIdQuery(Guid Id) : IRequest<ProcedureGroupingRuleDto>, ICodeSetItemRequest;

public class GetProcedureGroupingRuleByIdQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : GetCodeSetByIdHandler<GetProcedureGroupingRuleByIdQuery, ProcedureGroupingRule, ProcedureGroupingRuleDto>(db, currentOrg);
