using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>An organization's fee schedule; soft-deleted (hidden by a query filter).</summary>
public class FeeSchedule : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public string ScheduleCode { get; set; } = string.Empty;
    public FeeScheduleCategory Category { get; set; }
    public string? State { get; set; }
    public FeeScheduleGeoType GeoType { get; set; }
    public string GeoCode { get; set; } = string.Empty;
    public string GeoName { get; set; } = string.Empty;
    public BillingType BillingType { get; set; }
    public List<int> Years { get; set; } = new();
    public List<int> Quarters { get; set; } = new();
    public CalculationModel CalculationModel { get; set; }
    /// <summary>Code (or id) of the schedule whose fees this one adopts when it has no line of its own.</summary>
    public string? AdoptFeeScheduleId { get; set; }
    /// <summary>Percent added to every fee the schedule gives (-10 = 10% less).</summary>
    public decimal MultiplierPct { get; set; }
    public FeeScheduleCategory? FallbackCategory { get; set; }
    public FeeScheduleStatus Status { get; set; } = FeeScheduleStatus.Active;
    public string? Source { get; set; }
    public string? Notes { get; set; }
    public bool IsDeleted { get; set; }
    public List<FeeScheduleLine> Lines { get; set; } = new();
}
