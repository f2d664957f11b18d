/*
 * Handles all five facility participation requests by routing each one to the shared
 * ParticipationHandlers base. The overrides below tell that base how a facility owns a
 * participation: which column holds the owner, how the owner's name is read, which label to use
 * and which facility Ids belong to an organization.
 */
using System.Linq.Expressions;
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.FacilityPlanParticipations.Commands.CreateFacilityPlanParticipation;
using MeldaLix.Application.FacilityPlanParticipations.Commands.DeleteFacilityPlanParticipation;
using MeldaLix.Application.FacilityPlanParticipations.Commands.UpdateFacilityPlanParticipation;
using MeldaLix.Application.FacilityPlanParticipations.Queries.GetFacilityPlanParticipationDetail;
using MeldaLix.Application.FacilityPlanParticipations.Queries.GetFacilityPlanParticipations;
using MeldaLix.Application.PlanParticipations;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.FacilityPlanParticipations;

public class FacilityPlanParticipationHandlers(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : ParticipationHandlers<FacilityPlanParticipation, FacilityPlanParticipationListItemDto, FacilityPlanParticipationDetailDto>(db, currentOrg),
      IRequestHandler<GetFacilityPlanParticipationsQuery, PaginatedList<FacilityPlanParticipationListItemDto>>,
      IRequestHandler<GetFacilityPlanParticipationDetailQuery, Result<FacilityPlanParticipationDetailDto>>,
      IRequestHandler<CreateFacilityPlanParticipationCommand, Result<Guid>>,
      IRequestHandler<UpdateFacilityPlanParticipationCommand, Result>,
      IRequestHandler<DeleteFacilityPlanParticipationCommand, Result>
{
    protected override Expression<Func<FacilityPlanParticipation, Guid?>> OwnerId => p => p.FacilityId;
    protected override Expression<Func<FacilityPlanParticipation, string?>> OwnerName => p => p.Facility!.Name;
    protected override string OwnerLabel => "Facility";
    /// <summary>
    /// Only facilities of the given organization count as owners; the method returns an unexecuted
    /// query of Ids rather than a list.
    /// </summary>
    protected override IQueryable<Guid> Owners(Guid organizationId) => Db.Facilities.Where(f => f.OrganizationId == organizationId).Select(f => f.Id);
    /// <summary>
    /// ownerId must not be null, because .Value on a null Guid? throws InvalidOperationException;
    /// the facility commands carry a non-nullable FacilityId, so through them it is always set.
    /// </summary>
    protected override void SetOwner(FacilityPlanParticipation p, Guid? ownerId) => p.FacilityId = ownerId!.Value;

    public Task<PaginatedList<FacilityPlanParticipationListItemDto>> Handle(GetFacilityPlanParticipationsQuery r, CancellationToken ct) => ListAsync(r, ct);
    public Task<Result<FacilityPlanParticipationDetailDto>> Handle(GetFacilityPlanParticipationDetailQuery r, CancellationToken ct) => DetailAsync(r.Id, ct);
    /// <summary>
    /// Only create passes an organization Id from the command; detail, update and delete pass just
    /// the record Id.
    /// </summary>
    public Task<Result<Guid>> Handle(CreateFacilityPlanParticipationCommand r, CancellationToken ct) => CreateAsync(r.OrganizationId, r, ct);
    public Task<Result> Handle(UpdateFacilityPlanParticipationCommand r, CancellationToken ct) => UpdateAsync(r.Id, r, ct);
    public Task<Result> Handle(DeleteFacilityPlanParticipationCommand r, CancellationToken ct) => DeleteAsync(r.Id, ct);

}
