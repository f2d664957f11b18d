/*
 * Binds the procedure grouping rule create command to the shared CreateCodeSetHandler, which gets
 * the database and the current-organization provider.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.ProcedureGroupingRules.Commands.CreateProcedureGroupingRule;

/// <summary>
/// The command declares no members; its settable fields all come from ProcedureGroupingRuleFields.
/// </summary>
public record CreateProcedureGroupingRuleCommand : ProcedureGroupingRuleFields, IRequest<Guid>;

public class CreateProcedureGroupingRuleCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : CreateCodeSetHandler<CreateProcedureGroupingRuleCommand, ProcedureGroupingRule>(db, currentOrg);
