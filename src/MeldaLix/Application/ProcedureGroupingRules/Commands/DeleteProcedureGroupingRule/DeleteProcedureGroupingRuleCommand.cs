/*
 * Binds the procedure grouping rule delete command to the shared DeleteCodeSetHandler. The command
 * exposes its Id through ICodeSetItemRequest.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.ProcedureGroupingRules.Commands.DeleteProcedureGroupingRule;

public record DeleteProcedureGroupingRuleCommand(Guid Id) : IRequest, ICodeSetItemRequest;

public class DeleteProcedureGroupingRuleCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : DeleteCodeSetHandler<DeleteProcedureGroupingRuleCommand, ProcedureGroupingRule>(db, currentOrg);
