/*
 * Handles all five rendering provider plan participation requests by delegating to the shared
 * ParticipationHandlers base. It is also the bulk importer for the
 * RenderingProviderPlanParticipation import type. The class supplies only what is specific to
 * rendering providers: how to read and set the owning entity provider, its display name, the owner
 * label and which provider ids belong to an organization. Each Handle method forwards in one line
 * to a base method.
 */
using System.Linq.Expressions;
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.PlanParticipations;
using MeldaLix.Application.RenderingProviderPlanParticipations.Commands.CreateRenderingProviderPlanParticipation;
using MeldaLix.Application.RenderingProviderPlanParticipations.Commands.DeleteRenderingProviderPlanParticipation;
using MeldaLix.Application.RenderingProviderPlanParticipations.Commands.UpdateRenderingProviderPlanParticipation;
using MeldaLix.Application.RenderingProviderPlanParticipations.Queries.GetRenderingProviderPlanParticipationDetail;
using MeldaLix.Application.RenderingProviderPlanParticipations.Queries.GetRenderingProviderPlanParticipations;
using MeldaLix.Application.Settings;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.RenderingProviderPlanParticipations;

public class RenderingProviderPlanParticipationHandlers(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : ParticipationHandlers<RenderingProviderPlanParticipation, RenderingProviderPlanParticipationListItemDto, RenderingProviderPlanParticipationDetailDto>(db, currentOrg),
      ISettingsImporter,
      IRequestHandler<GetRenderingProviderPlanParticipationsQuery, PaginatedList<RenderingProviderPlanParticipationListItemDto>>,
      IRequestHandler<GetRenderingProviderPlanParticipationDetailQuery, Result<RenderingProviderPlanParticipationDetailDto>>,
      IRequestHandler<CreateRenderingProviderPlanParticipationCommand, Result<Guid>>,
      IRequestHandler<UpdateRenderingProviderPlanParticipationCommand, Result>,
      IRequestHandler<DeleteRenderingProviderPlanParticipationCommand, Result>
{
    /// <summary>
    /// BulkImportSettingsCommandHandler picks this class from the registered importers by comparing
    /// this Type with the requested import type.
    /// </summary>
    public SettingsImportType Type => SettingsImportType.RenderingProviderPlanParticipation;

    /// <summary>
    /// OwnerId and OwnerName are expression trees rather than delegates, so they can be used inside
    /// database queries. They must stay translatable, and OwnerName reads through the
    /// EntityProvider navigation.
    /// </summary>
    protected override Expression<Func<RenderingProviderPlanParticipation, Guid?>> OwnerId => p => p.EntityProviderId;
    protected override Expression<Func<RenderingProviderPlanParticipation, string?>> OwnerName => p => p.EntityProvider!.ProviderName;
    protected override string OwnerLabel => "Rendering provider";
    /// <summary>
    /// Owners is an unexecuted query, not a list, of the ids of the organization's entity
    /// providers; nothing runs until it is enumerated or composed.
    /// </summary>
    protected override IQueryable<Guid> Owners(Guid organizationId) => Db.EntityProviders.Where(p => p.OrganizationId == organizationId).Select(p => p.Id);
    /// <summary>
    /// ownerId must not be null, because reading Value on a null Guid? throws
    /// InvalidOperationException.
    /// </summary>
    protected override void SetOwner(RenderingProviderPlanParticipation p, Guid? ownerId) => p.EntityProviderId = ownerId!.Value;

    public Task<PaginatedList<RenderingProviderPlanParticipationListItemDto>> Handle(GetRenderingProviderPlanParticipationsQuery r, CancellationToken ct) => ListAsync(r, ct);
    public Task<Result<RenderingProviderPlanParticipationDetailDto>> Handle(GetRenderingProviderPlanParticipationDetailQuery r, CancellationToken ct) => DetailAsync(r.Id, ct);
    /// <summary>
    /// CreateAsync gets null in the position where UpdateAsync gets the record id.
    /// </summary>
    public Task<Result<Guid>> Handle(CreateRenderingProviderPlanParticipationCommand r, CancellationToken ct) => CreateAsync(null, r, ct);
    public Task<Result> Handle(UpdateRenderingProviderPlanParticipationCommand r, CancellationToken ct) => UpdateAsync(r.Id, r, ct);
    public Task<Result> Handle(DeleteRenderingProviderPlanParticipationCommand r, CancellationToken ct) => DeleteAsync(r.Id, ct);
}
