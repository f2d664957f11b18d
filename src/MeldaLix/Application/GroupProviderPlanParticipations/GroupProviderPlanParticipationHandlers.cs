/*
 * Handles every group-provider participation request by delegating to the generic
 * ParticipationHandlers base. This class tells the base how a participation names, lists and sets
 * its owner, an entity provider. Result-returning handlers pass the base result straight through.
 * The plain handlers call the same base methods and send the result through OrThrow, which turns a
 * failure into an exception. The class also implements ISettingsImporter for the
 * GroupProviderPlanParticipation import type.
 */
using System.Linq.Expressions;
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.GroupProviderPlanParticipations.Commands.CreateGroupProviderPlanParticipation;
using MeldaLix.Application.GroupProviderPlanParticipations.Commands.DeleteGroupProviderPlanParticipation;
using MeldaLix.Application.GroupProviderPlanParticipations.Commands.UpdateGroupProviderPlanParticipation;
using MeldaLix.Application.GroupProviderPlanParticipations.Queries.GetGroupProviderPlanParticipationDetail;
using MeldaLix.Application.GroupProviderPlanParticipations.Queries.GetGroupProviderPlanParticipations;
using MeldaLix.Application.PlanParticipations;
using MeldaLix.Application.Settings;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Plain = MeldaLix.Application.Features.GroupProviderPlanParticipations;

namespace MeldaLix.Application.GroupProviderPlanParticipations;

/// <summary>
/// Group-provider participations for both URL families: the api/GroupProviderPlanParticipations requests
/// answer with Result, the api/group-provider-plan-participations ones with plain values and throw on failure.
/// </summary>
public class GroupProviderPlanParticipationHandlers(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : ParticipationHandlers<GroupProviderPlanParticipation, GroupProviderPlanParticipationListItemDto, GroupProviderPlanParticipationDetailDto>(db, currentOrg),
      ISettingsImporter,
      IRequestHandler<GetGroupProviderPlanParticipationsQuery, PaginatedList<GroupProviderPlanParticipationListItemDto>>,
      IRequestHandler<GetGroupProviderPlanParticipationDetailQuery, Result<GroupProviderPlanParticipationDetailDto>>,
      IRequestHandler<CreateGroupProviderPlanParticipationCommand, Result<Guid>>,
      IRequestHandler<UpdateGroupProviderPlanParticipationCommand, Result>,
      IRequestHandler<DeleteGroupProviderPlanParticipationCommand, Result>,
      IRequestHandler<Plain.Commands.CreateGroupProviderPlanParticipation.CreateGroupProviderPlanParticipationCommand, Plain.Commands.CreateGroupProviderPlanParticipation.CreateGroupProviderPlanParticipationResult>,
      IRequestHandler<Plain.Commands.UpdateGroupProviderPlanParticipation.UpdateGroupProviderPlanParticipationCommand, Plain.Commands.UpdateGroupProviderPlanParticipation.UpdateGroupProviderPlanParticipationResult>,
      IRequestHandler<Plain.Commands.DeleteGroupProviderPlanParticipation.DeleteGroupProviderPlanParticipationCommand, Plain.Commands.DeleteGroupProviderPlanParticipation.DeleteGroupProviderPlanParticipationResult>,
      IRequestHandler<Plain.Queries.GetGroupProviderPlanParticipationList.GetGroupProviderPlanParticipationListQuery, Plain.Queries.GetGroupProviderPlanParticipationList.GetGroupProviderPlanParticipationListResult>,
      IRequestHandler<Plain.Queries.GetGroupPlanParticipations.GetGroupPlanParticipationsQuery, IReadOnlyList<Plain.Queries.GetGroupPlanParticipations.GroupPlanParticipationDto>>,
      IRequestHandler<Plain.Queries.GetGroupPractices.GetGroupPracticesQuery, IReadOnlyList<Plain.Queries.GetGroupPractices.GroupPracticeDto>>
{
    public SettingsImportType Type => SettingsImportType.GroupProviderPlanParticipation;

    // The owner's id and name are given as translatable expressions; the name is null when the
    // participation has no provider.
    protected override Expression<Func<GroupProviderPlanParticipation, Guid?>> OwnerId => p => p.EntityProviderId;
    protected override Expression<Func<GroupProviderPlanParticipation, string?>> OwnerName => p => p.EntityProvider != null ? p.EntityProvider.ProviderName : null;
    protected override string OwnerLabel => "Group provider";
    // Returned as a query of the organization's provider ids, not as a loaded list.
    protected override IQueryable<Guid> Owners(Guid organizationId) => Db.EntityProviders.Where(p => p.OrganizationId == organizationId).Select(p => p.Id);
    protected override void SetOwner(GroupProviderPlanParticipation p, Guid? ownerId) => p.EntityProviderId = ownerId;

    // The Result family returns the base results unchanged; create passes null as the base's first
    // argument.
    public Task<PaginatedList<GroupProviderPlanParticipationListItemDto>> Handle(GetGroupProviderPlanParticipationsQuery r, CancellationToken ct) => ListAsync(r, ct);
    public Task<Result<GroupProviderPlanParticipationDetailDto>> Handle(GetGroupProviderPlanParticipationDetailQuery r, CancellationToken ct) => DetailAsync(r.Id, ct);
    public Task<Result<Guid>> Handle(CreateGroupProviderPlanParticipationCommand r, CancellationToken ct) => CreateAsync(null, r, ct);
    public Task<Result> Handle(UpdateGroupProviderPlanParticipationCommand r, CancellationToken ct) => UpdateAsync(r.Id, r, ct);
    public Task<Result> Handle(DeleteGroupProviderPlanParticipationCommand r, CancellationToken ct) => DeleteAsync(r.Id, ct);

    // Throws through OrThrow on failure, otherwise returns the new id.
    public async Task<Plain.Commands.CreateGroupProviderPlanParticipation.CreateGroupProviderPlanParticipationResult> Handle(
        Plain.Commands.CreateGroupProviderPlanParticipation.CreateGroupProviderPlanParticipationCommand r, CancellationToken ct) =>
        new(OrThrow(await CreateAsync(null, r, ct)).Value);

    public async Task<Plain.Commands.UpdateGroupProviderPlanParticipation.UpdateGroupProviderPlanParticipationResult> Handle(
        Plain.Commands.UpdateGroupProviderPlanParticipation.UpdateGroupProviderPlanParticipationCommand r, CancellationToken ct)
    {
        // Checked only for failure; the id returned is the one requested.
        OrThrow(await UpdateAsync(r.Id, r, ct));
        return new(r.Id);
    }

    public async Task<Plain.Commands.DeleteGroupProviderPlanParticipation.DeleteGroupProviderPlanParticipationResult> Handle(
        Plain.Commands.DeleteGroupProviderPlanParticipation.DeleteGroupProviderPlanParticipationCommand r, CancellationToken ct)
    {
        // On success, reports the requested id as deleted.
        OrThrow(await DeleteAsync(r.Id, ct));
        return new(r.Id, true);
    }

    public async Task<Plain.Queries.GetGroupProviderPlanParticipationList.GetGroupProviderPlanParticipationListResult> Handle(
        Plain.Queries.GetGroupProviderPlanParticipationList.GetGroupProviderPlanParticipationListQuery r, CancellationToken ct)
    {
        // Reuses the paged list and copies its items, total and page number. The page size
        // returned is the one requested, read through IParticipationListQuery.
        var list = await ListAsync(r, ct);
        return new(list.Items, list.TotalCount, list.PageNumber, ((IParticipationListQuery)r).PageSize);
    }

    public async Task<IReadOnlyList<Plain.Queries.GetGroupPlanParticipations.GroupPlanParticipationDto>> Handle(
        Plain.Queries.GetGroupPlanParticipations.GetGroupPlanParticipationsQuery r, CancellationToken ct) =>
        await OwnerRowsAsync<Plain.Queries.GetGroupPlanParticipations.GroupPlanParticipationDto>(r.GroupProviderId, ct);

    /// <summary>The entities (practices) the group provider belongs to.</summary>
    public async Task<IReadOnlyList<Plain.Queries.GetGroupPractices.GroupPracticeDto>> Handle(Plain.Queries.GetGroupPractices.GetGroupPracticesQuery r, CancellationToken ct)
    {
        // The current organization, used to confirm that the provider belongs to it.
        var orgId = await currentOrg.GetCurrentOrganizationIdAsync(ct);
        var provider = Db.EntityProviders.Where(p => p.Id == r.GroupProviderId && p.OrganizationId == orgId);
        // Existence is checked first, so an unknown provider or one from another organization
        // gives NotFoundException, not an empty list.
        if (!await provider.AnyAsync(ct))
            throw new NotFoundException("Group provider", r.GroupProviderId);
        // Practices come from the provider's Entities, ordered by legal name.
        return await provider.SelectMany(p => p.Entities).OrderBy(e => e.LegalName)
            .Select(e => new Plain.Queries.GetGroupPractices.GroupPracticeDto(e.Id, e.LegalName, e.GroupNpi)).ToListAsync(ct);
    }

    /// <summary>The plain-value family reports failures as the exceptions the API maps to 400/403/404.</summary>
    private static TResult OrThrow<TResult>(TResult result) where TResult : Ardalis.Result.IResult
    {
        // All error messages joined with spaces, used by NotFound and by the fallback case.
        var message = string.Join(" ", result.Errors);
        // Ok, Created and NoContent pass through unchanged. NotFound uses the joined messages or a
        // default text. Invalid groups validation errors by identifier, with null becoming an
        // empty key, so two PayerId errors and one error without an identifier give {"PayerId": [2
        // messages], "": [1 message]}. Any other failing status becomes a ValidationException that
        // carries the joined messages.
        return result.Status switch
        {
            ResultStatus.Ok or ResultStatus.Created or ResultStatus.NoContent => result,
            ResultStatus.NotFound => throw new NotFoundException(message.Length > 0 ? message : "Group provider plan participation not found."),
            ResultStatus.Forbidden => throw new ForbiddenAccessException(),
            ResultStatus.Invalid => throw new ValidationException(result.ValidationErrors.GroupBy(e => e.Identifier ?? string.Empty)
                .ToDictionary(g => g.Key, g => g.Select(e => e.ErrorMessage).ToArray())),
            _ => throw new ValidationException(string.Empty, message),
        };
    }
}
