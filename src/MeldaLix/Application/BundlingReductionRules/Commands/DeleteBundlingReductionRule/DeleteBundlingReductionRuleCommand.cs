using Ardalis.Result;
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.BundlingReductionRules.Commands.DeleteBundlingReductionRule;

/// <summary>Deletes a bundling/reduction rule: NotFound when unknown, Conflict when other records use it.</summary>
public record DeleteBundlingReductionRuleCommand(Guid Id) : IRequest<Result>, ICodeSetItemRequest;

public class DeleteBundlingReductionRuleCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : DeleteCodeSetResultHandler<DeleteBundlingReductionRuleCommand, BundlingReductionRule>(db, currentOrg);
