/*
 * Creates a bundling/reduction rule: the shared create handler sets the caller's organization,
 * copies and checks the fields, saves, and returns the new Id.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.BundlingReductionRules.Commands.CreateBundlingReductionRule;

public record CreateBundlingReductionRuleCommand : BundlingReductionRuleFields, IRequest<Guid>;

public class CreateBundlingReductionRuleCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : CreateCodeSetHandler<CreateBundlingReductionRuleCommand, BundlingReductionRule>(db, currentOrg);
