/*
 * Handles all entity plan participation requests by adapting the generic ParticipationHandlers
 * base to entities. The overrides tell the base how to read a participation's owner id and name,
 * what label to use, which owner ids exist in an organization, and how to set the owner. Each
 * Handle method then forwards to a base operation: list, detail, create, update or delete. Bulk
 * creation builds one ParticipationFields per distinct plan and passes them all to the base
 * AddAsync.
 */
using System.Linq.Expressions;
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.EntityPlanParticipations.Commands.BulkCreateEntityPlanParticipations;
using MeldaLix.Application.EntityPlanParticipations.Commands.CreateEntityPlanParticipation;
using MeldaLix.Application.EntityPlanParticipations.Commands.DeleteEntityPlanParticipation;
using MeldaLix.Application.EntityPlanParticipations.Commands.UpdateEntityPlanParticipation;
using MeldaLix.Application.EntityPlanParticipations.Queries.GetEntityPlanParticipationDetail;
using MeldaLix.Application.EntityPlanParticipations.Queries.GetEntityPlanParticipations;
using MeldaLix.Application.PlanParticipations;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.EntityPlanParticipations;

public class EntityPlanParticipationHandlers(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : ParticipationHandlers<EntityPlanParticipation, EntityPlanParticipationListItemDto, EntityPlanParticipationDetailDto>(db, currentOrg),
      IRequestHandler<GetEntityPlanParticipationsQuery, PaginatedList<EntityPlanParticipationListItemDto>>,
      IRequestHandler<GetEntityPlanParticipationDetailQuery, Result<EntityPlanParticipationDetailDto>>,
      IRequestHandler<CreateEntityPlanParticipationCommand, Result<Guid>>,
      IRequestHandler<BulkCreateEntityPlanParticipationsCommand, Result<List<Guid>>>,
      IRequestHandler<UpdateEntityPlanParticipationCommand, Result>,
      IRequestHandler<DeleteEntityPlanParticipationCommand, Result>
{
    /// <summary>
    /// These expressions run inside EF Core queries; the null-forgiving Entity! only silences the
    /// compiler.
    /// </summary>
    protected override Expression<Func<EntityPlanParticipation, Guid?>> OwnerId => p => p.EntityId;
    protected override Expression<Func<EntityPlanParticipation, string?>> OwnerName => p => p.Entity!.LegalName;
    protected override string OwnerLabel => "Entity";
    /// <summary>
    /// Supplies the ids of the organization's entities as a query, so the base class can check
    /// owners against it in the database.
    /// </summary>
    protected override IQueryable<Guid> Owners(Guid organizationId) => Db.Entities.Where(e => e.OrganizationId == organizationId).Select(e => e.Id);
    /// <summary>
    /// Nullable.Value throws InvalidOperationException when ownerId is null, so callers must always
    /// pass an owner.
    /// </summary>
    protected override void SetOwner(EntityPlanParticipation p, Guid? ownerId) => p.EntityId = ownerId!.Value;

    public Task<PaginatedList<EntityPlanParticipationListItemDto>> Handle(GetEntityPlanParticipationsQuery r, CancellationToken ct) => ListAsync(r, ct);
    public Task<Result<EntityPlanParticipationDetailDto>> Handle(GetEntityPlanParticipationDetailQuery r, CancellationToken ct) => DetailAsync(r.Id, ct);
    /// <summary>
    /// Create uses the organization id carried in the command, while the other operations pass only
    /// ids to the base class.
    /// </summary>
    public Task<Result<Guid>> Handle(CreateEntityPlanParticipationCommand r, CancellationToken ct) => CreateAsync(r.OrganizationId, r, ct);
    public Task<Result> Handle(UpdateEntityPlanParticipationCommand r, CancellationToken ct) => UpdateAsync(r.Id, r, ct);
    public Task<Result> Handle(DeleteEntityPlanParticipationCommand r, CancellationToken ct) => DeleteAsync(r.Id, ct);

    public async Task<Result<List<Guid>>> Handle(BulkCreateEntityPlanParticipationsCommand r, CancellationToken ct)
    {
        // A null or empty plan list is rejected before anything is built or saved.
        if (r.PlanIds is not { Count: > 0 })
            return Result.Invalid(new ValidationError { ErrorMessage = "At least one plan is required." });
        // Duplicate plan ids are removed, so [P1, P1, P2] yields two participations, one for P1
        // and one for P2.
        return await AddAsync(null, r.PlanIds.Distinct().Select(planId => new ParticipationFields(
            r.EntityId, r.PayerId, planId, r.ParticipationStatus, r.EffectiveFrom, r.EffectiveTo, r.Source, r.IsActive)), ct);
    }
}
