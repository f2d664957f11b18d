/*
 * Builds one page of the current organization's entity fee schedules, filtered, searched and
 * sorted. Handle reads the organization id, starts a no-tracking query scoped to it, and narrows
 * it with each filter that was supplied. It then applies free-text search over the SearchFields
 * map and ordering over the SortKeys map, with CreatedAt passed as the last Sort argument. Only
 * after that are rows mapped through the DTO's Projection expression, so EF Core runs filtering,
 * sorting, counting and paging in one database query.
 */
using System.Linq.Expressions;
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Entities;
using MeldaLix.Application.FeeSchedules.Queries.GetFeeSchedules;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityFeeSchedules.Queries.GetEntityFeeSchedules;

/// <summary>
/// Every filter is optional: a null value leaves that filter out, while PageNumber and PageSize are
/// always passed on to the paging step.
/// </summary>
public record GetEntityFeeSchedulesQuery(string? Search, string? SearchField, string? SearchFields, string? SortBy, string? SortOrder,
    string? FilterEntityName, string? FilterDba, EntityType? FilterEntityType, CommercialInStrategy? FilterBillableStrategy,
    CommercialInStrategy? FilterExpectedStrategy, string? FilterCreatedBy, DateTime? FilterCreatedFrom, DateTime? FilterCreatedTo,
    int PageNumber, int PageSize) : IRequest<PaginatedList<EntityFeeScheduleListItemDto>>;

public record EntityFeeScheduleListItemDto
{
    public Guid Id { get; init; }
    public Guid EntityId { get; init; }
    public string EntityName { get; init; } = string.Empty;
    public string? Dba { get; init; }
    public EntityType EntityType { get; init; }
    public CommercialInStrategy BillableCommercialInStrategy { get; init; }
    public decimal? BillableMedicarePercent { get; init; }
    public CommercialInStrategy ExpectedCommercialInStrategy { get; init; }
    public decimal? ExpectedMedicarePercent { get; init; }
    public int BillableCustomLineCount { get; init; }
    public int ExpectedCustomLineCount { get; init; }
    public DateTime CreatedAt { get; init; }
    public string? CreatedBy { get; init; }
    public DateTime? UpdatedAt { get; init; }

    /// <summary>
    /// Because this is an expression tree, EF Core translates it to SQL rather than loading
    /// entities. The two line counts become subqueries split by Kind: a schedule with three
    /// billable lines and one expected line gives 3 and 1. The null-forgiving Entity! only silences
    /// the compiler, since nothing is dereferenced in memory.
    /// </summary>
    public static readonly Expression<Func<EntityFeeSchedule, EntityFeeScheduleListItemDto>> Projection = s => new EntityFeeScheduleListItemDto
    {
        Id = s.Id, EntityId = s.EntityId, EntityName = s.Entity!.LegalName, Dba = s.Entity.Dba, EntityType = s.Entity.Type,
        BillableCommercialInStrategy = s.BillableCommercialInStrategy, BillableMedicarePercent = s.BillableMedicarePercent,
        ExpectedCommercialInStrategy = s.ExpectedCommercialInStrategy, ExpectedMedicarePercent = s.ExpectedMedicarePercent,
        BillableCustomLineCount = s.CustomLines.Count(l => l.Kind == EntityFeeScheduleAmountKind.BillableCommercialIn),
        ExpectedCustomLineCount = s.CustomLines.Count(l => l.Kind == EntityFeeScheduleAmountKind.ExpectedCommercialIn),
        CreatedAt = s.CreatedAt, CreatedBy = s.CreatedBy, UpdatedAt = s.UpdatedAt
    };
}

public class GetEntityFeeSchedulesQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : IRequestHandler<GetEntityFeeSchedulesQuery, PaginatedList<EntityFeeScheduleListItemDto>>
{
    /// <summary>
    /// Keys are matched without regard to case, so a request field of "dba" selects the Dba column.
    /// </summary>
    private static readonly Dictionary<string, Expression<Func<EntityFeeSchedule, string?>>> SearchFields = new(StringComparer.OrdinalIgnoreCase)
    {
        ["EntityName"] = s => s.Entity!.LegalName, ["Dba"] = s => s.Entity!.Dba, ["CreatedBy"] = s => s.CreatedBy
    };

    /// <summary>
    /// Each selector returns object? so enums, decimals and dates can share one dictionary;
    /// "CreatedDate" maps to the CreatedAt column.
    /// </summary>
    private static readonly Dictionary<string, Expression<Func<EntityFeeSchedule, object?>>> SortKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        ["EntityName"] = s => s.Entity!.LegalName, ["Dba"] = s => s.Entity!.Dba, ["EntityType"] = s => s.Entity!.Type,
        ["BillableStrategy"] = s => s.BillableCommercialInStrategy, ["ExpectedStrategy"] = s => s.ExpectedCommercialInStrategy,
        ["BillableMedicarePercent"] = s => s.BillableMedicarePercent, ["ExpectedMedicarePercent"] = s => s.ExpectedMedicarePercent,
        ["CreatedDate"] = s => s.CreatedAt
    };

    public async Task<PaginatedList<EntityFeeScheduleListItemDto>> Handle(GetEntityFeeSchedulesQuery r, CancellationToken ct)
    {
        var orgId = await currentOrg.GetCurrentOrganizationIdAsync(ct);
        // The organization scope is applied first, so every later filter and the search only
        // narrow rows that already belong to the caller's organization.
        var q = db.EntityFeeSchedules.AsNoTracking().Where(s => s.OrganizationId == orgId);
        if (r.FilterEntityType is { } type) q = q.Where(s => s.Entity!.Type == type);
        if (r.FilterBillableStrategy is { } billable) q = q.Where(s => s.BillableCommercialInStrategy == billable);
        if (r.FilterExpectedStrategy is { } expected) q = q.Where(s => s.ExpectedCommercialInStrategy == expected);
        // ToUniversalTime shifts a local-kind bound to UTC before it is captured in the query; the
        // lower bound is inclusive.
        if (r.FilterCreatedFrom is { } from) q = q.Where(s => s.CreatedAt >= from.ToUniversalTime());
        // The upper bound is exclusive and comes from CreatedEnd, so a row is kept only when it is
        // strictly earlier than the computed end.
        if (r.FilterCreatedTo is { } to) q = q.Where(s => s.CreatedAt < CodeSetQueryExtensions.CreatedEnd(to));
        // The shared Contains helper is reused from the fee schedule list for the legal name, DBA
        // and creator filters.
        q = GetFeeSchedulesQueryHandler.Contains(q, s => s.Entity!.LegalName, r.FilterEntityName);
        q = GetFeeSchedulesQueryHandler.Contains(q, s => s.Entity!.Dba, r.FilterDba);
        q = GetFeeSchedulesQueryHandler.Contains(q, s => s.CreatedBy, r.FilterCreatedBy);
        // Sorting is applied to the entity query before projection, so the SortKeys selectors can
        // still reach Entity columns.
        q = q.Search(r.Search, r.SearchField, r.SearchFields, SearchFields).Sort(r.SortBy, r.SortOrder, SortKeys, s => s.CreatedAt);
        // The projection is attached last, and CreateAsync counts and pages the projected query
        // using the requested page number and size.
        return await PaginatedList<EntityFeeScheduleListItemDto>.CreateAsync(q.Select(EntityFeeScheduleListItemDto.Projection), r.PageNumber, r.PageSize, ct);
    }
}
