/*
 * Updates a rule by Id: the shared handler loads it within the caller's organization and throws
 * NotFoundException if it is absent. It then copies, checks and saves the fields as a create does.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.BundlingReductionRules.Commands.UpdateBundlingReductionRule;

public record UpdateBundlingReductionRuleCommand : BundlingReductionRuleFields, IRequest, ICodeSetItemRequest
{
    public Guid Id { get; init; }
}

public class UpdateBundlingReductionRuleCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : UpdateCodeSetHandler<UpdateBundlingReductionRuleCommand, BundlingReductionRule>(db, currentOrg);
