/*
 * Adds the target Id to the applicability rule fields; the generic code-set update handler finds
 * that rule and applies the fields to it.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.ApplicabilityRules.Commands.UpdateApplicabilityRule;

public record UpdateApplicabilityRuleCommand : ApplicabilityRuleFields, IRequest, ICodeSetItemRequest
{
    public Guid Id { get; init; }
}

public class UpdateApplicabilityRuleCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : UpdateCodeSetHandler<UpdateApplicabilityRuleCommand, ApplicabilityRule>(db, currentOrg);
