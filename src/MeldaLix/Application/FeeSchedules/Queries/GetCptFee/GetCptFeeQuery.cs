/*
 * Prices one code in one schedule for the current organization. The handler requires an
 * organization, rejects a blank code, loads the schedule within the organization (not found
 * otherwise) and hands over to FeeScheduleRules.PriceAsync, which fills the result.
 */
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.FeeSchedules.Queries.GetCptFee;

/// <summary>Prices a code in a schedule (see FeeScheduleRules.PriceAsync).</summary>
public record GetCptFeeQuery(Guid FeeScheduleId, string CptHcpcs, string? Modifier, string? Zip, decimal? Units) : IRequest<CptFeeResult>;

/// <summary>
/// When Found is false, only the echoed request fields and Units are set.
/// </summary>
public class CptFeeResult
{
    public Guid FeeScheduleId { get; set; }
    public string ScheduleCode { get; set; } = string.Empty;
    public string CptHcpcs { get; set; } = string.Empty;
    public string Modifier { get; set; } = string.Empty;
    public string Zip { get; set; } = string.Empty;
    public decimal Units { get; set; }
    public bool Found { get; set; }
    /// <summary>
    /// UnitFee and TotalFee are each rounded to two places from the unrounded fee, so TotalFee need
    /// not equal UnitFee × Units.
    /// </summary>
    public decimal? UnitFee { get; set; }
    public decimal? TotalFee { get; set; }
    /// <summary>Schedule, Adopted or Fallback: where the fee came from.</summary>
    public string? Source { get; set; }
    /// <summary>
    /// Set only when Found; the schedule whose line gave the fee, which differs from FeeScheduleId
    /// after adoption or fallback.
    /// </summary>
    public Guid? SourceFeeScheduleId { get; set; }
    public string? SourceScheduleCode { get; set; }
    public decimal? Rv { get; set; }
    public PctcIndicator? PctcIndicator { get; set; }
}

public class GetCptFeeQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<GetCptFeeQuery, CptFeeResult>
{
    public async Task<CptFeeResult> Handle(GetCptFeeQuery r, CancellationToken ct)
    {
        var orgId = await currentOrg.RequireOrganizationAsync(ct);
        // The code is checked before the schedule is loaded, so a blank code fails validation even
        // for an unknown schedule.
        if (string.IsNullOrWhiteSpace(r.CptHcpcs))
            throw new Common.Exceptions.ValidationException("CptHcpcs", "CPT/HCPCS is required");
        var schedule = await FeeScheduleRules.GetAsync(db, orgId, r.FeeScheduleId, ct);
        return await FeeScheduleRules.PriceAsync(db, orgId, schedule, r.CptHcpcs, r.Modifier, r.Zip, r.Units, ct);
    }
}
