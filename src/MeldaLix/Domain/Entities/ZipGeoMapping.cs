using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>Maps a ZIP, for a fee-schedule family and year, to its geography (locality/CBSA code) and case-mix group.</summary>
public class ZipGeoMapping : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public ZipGeoFsCategory FsCategory { get; set; }
    public string State { get; set; } = string.Empty;
    public string Zip { get; set; } = string.Empty;
    public int Year { get; set; }
    public string? CaseMixGroupCode { get; set; }
    public string? GeoCode { get; set; }
    public string? Description { get; set; }
    public bool IsActive { get; set; } = true;
}
