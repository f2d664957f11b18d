/*
 * Binds the applicability rule fields to the generic code-set create handler, which returns the
 * Guid of the new rule.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.ApplicabilityRules.Commands.CreateApplicabilityRule;

public record CreateApplicabilityRuleCommand : ApplicabilityRuleFields, IRequest<Guid>;

public class CreateApplicabilityRuleCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : CreateCodeSetHandler<CreateApplicabilityRuleCommand, ApplicabilityRule>(db, currentOrg);
