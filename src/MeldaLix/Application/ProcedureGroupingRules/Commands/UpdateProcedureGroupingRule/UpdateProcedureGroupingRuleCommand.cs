/*
 * Binds the procedure grouping rule update command to the shared UpdateCodeSetHandler, with the
 * database and current-organization provider.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.ProcedureGroupingRules.Commands.UpdateProcedureGroupingRule;

public record UpdateProcedureGroupingRuleCommand : ProcedureGroupingRuleFields, IRequest, ICodeSetItemRequest
{
    /// <summary>
    /// Id is declared here because ProcedureGroupingRuleFields, which the create command also uses,
    /// has none.
    /// </summary>
    public Guid Id { get; init; }
}

public class UpdateProcedureGroupingRuleCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : UpdateCodeSetHandler<UpdateProcedureGroupingRuleCommand, ProcedureGroupingRule>(db, currentOrg);
