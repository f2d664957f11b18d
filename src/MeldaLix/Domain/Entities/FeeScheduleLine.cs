using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>A fee of a schedule for a CPT/HCPCS code; an empty Zip or Modifier applies to all, a short Zip to the ZIPs it starts.</summary>
public class FeeScheduleLine : BaseAuditableEntity
{
    public Guid FeeScheduleId { get; set; }
    public FeeSchedule? FeeSchedule { get; set; }
    public string Zip { get; set; } = string.Empty;
    public string CptHcpcs { get; set; } = string.Empty;
    public string Modifier { get; set; } = string.Empty;
    public decimal FeeAmount { get; set; }
    public decimal? Rv { get; set; }
    public PctcIndicator? PctcIndicator { get; set; }
    public decimal? Fee50th { get; set; }
    public decimal? Fee60th { get; set; }
    public decimal? Fee70th { get; set; }
    public decimal? Fee75th { get; set; }
    public decimal? Fee80th { get; set; }
    public decimal? Fee85th { get; set; }
    public decimal? Fee90th { get; set; }
    public decimal? Fee95th { get; set; }
}
