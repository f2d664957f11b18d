/*
 * Picks the fee schedule for a claim context and can also price a code in it. The handler requires
 * an organization and takes the year and quarter from explicit values or from the date of service.
 * It calls FeeScheduleRules.SelectAsync and, when a schedule is found and a code is given, loads
 * that schedule and prices the code with FeeScheduleRules.PriceAsync into the result's Fee. A null
 * result means no active schedule holds the context, and then nothing is priced.
 */
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.FeeSchedules.Queries.GetCptFee;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleSelection;

/// <summary>The schedule that applies to a claim context; null when none does.</summary>
public record GetFeeScheduleSelectionQuery(FeeScheduleSelectionRequest Request) : IRequest<FeeScheduleSelectionResult?>;

/// <summary>Claim context: category, optional billing type, state/ZIP, date of service (or year/quarter), and optionally a code to price.</summary>
public record FeeScheduleSelectionRequest
{
    public FeeScheduleCategory Category { get; init; }
    public BillingType? BillingType { get; init; }
    public string? State { get; init; }
    public string? Zip { get; init; }
    /// <summary>
    /// Supplies the year and quarter when Year or Quarter is not given.
    /// </summary>
    public DateTime? DateOfService { get; init; }
    public int? Year { get; init; }
    public int? Quarter { get; init; }
    /// <summary>
    /// Optional; when blank, no fee is computed.
    /// </summary>
    public string? CptHcpcs { get; init; }
    public string? Modifier { get; init; }
    public decimal? Units { get; init; }
}

public class FeeScheduleSelectionResult
{
    public Guid FeeScheduleId { get; set; }
    public string ScheduleCode { get; set; } = string.Empty;
    public FeeScheduleCategory Category { get; set; }
    public BillingType BillingType { get; set; }
    public FeeScheduleGeoType GeoType { get; set; }
    public string GeoCode { get; set; } = string.Empty;
    public string GeoName { get; set; } = string.Empty;
    public string? State { get; set; }
    public string? Zip { get; set; }
    public int? Year { get; set; }
    public int? Quarter { get; set; }
    /// <summary>Geo code and case-mix group of the ZIP from the ZIP-to-geography mappings.</summary>
    public string? MappedGeoCode { get; set; }
    public string? CaseMixGroupCode { get; set; }
    /// <summary>
    /// Name of the chosen schedule's GeoType.
    /// </summary>
    public string MatchedOn { get; set; } = string.Empty;
    /// <summary>
    /// Filled only when a code was asked for; null otherwise.
    /// </summary>
    public CptFeeResult? Fee { get; set; }
}

public class GetFeeScheduleSelectionQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : IRequestHandler<GetFeeScheduleSelectionQuery, FeeScheduleSelectionResult?>
{
    public async Task<FeeScheduleSelectionResult?> Handle(GetFeeScheduleSelectionQuery query, CancellationToken ct)
    {
        var r = query.Request;
        var orgId = await currentOrg.RequireOrganizationAsync(ct);
        // An explicit Year wins over the date's year; with neither, every year matches.
        var year = r.Year ?? r.DateOfService?.Year;
        // The month maps to its quarter by integer division: February gives 4 / 3 = 1, April gives
        // 6 / 3 = 2, December gives 14 / 3 = 4.
        var quarter = r.Quarter ?? (r.DateOfService is { } d ? (d.Month + 2) / 3 : null);
        // No schedule is excluded in a direct selection.
        var selected = await FeeScheduleRules.SelectAsync(db, orgId, r.Category, r.BillingType, r.State, r.Zip, year, quarter, null, ct);
        // The schedule is reloaded by the selected id, and the raw request ZIP is passed on, since
        // PriceAsync normalizes it.
        if (selected != null && !string.IsNullOrWhiteSpace(r.CptHcpcs))
            selected.Fee = await FeeScheduleRules.PriceAsync(db, orgId, await FeeScheduleRules.GetAsync(db, orgId, selected.FeeScheduleId, ct),
                r.CptHcpcs, r.Modifier, r.Zip, r.Units, ct);
        return selected;
    }
}
