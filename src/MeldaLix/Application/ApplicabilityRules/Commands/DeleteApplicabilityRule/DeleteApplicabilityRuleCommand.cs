using Ardalis.Result;
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.ApplicabilityRules.Commands.DeleteApplicabilityRule;

/// <summary>Deletes an applicability rule: NotFound when unknown, Conflict when other records use it.</summary>
public record DeleteApplicabilityRuleCommand(Guid Id) : IRequest<Result>, ICodeSetItemRequest;

public class DeleteApplicabilityRuleCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : DeleteCodeSetResultHandler<DeleteApplicabilityRuleCommand, ApplicabilityRule>(db, currentOrg);
