/*
 * Describes a client of an organization: its legal and trade names, group NPI and tax id, type,
 * specialties and contact person. Its locations, providers and facilities are held as navigation
 * lists.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>A client of the organization (its own practice or one it works with).</summary>
public partial class Entity : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public string LegalName { get; set; } = string.Empty;
    public string? Dba { get; set; }
    public string? GroupNpi { get; set; }
    public string TaxId { get; set; } = string.Empty;
    public EntityType Type { get; set; }
    public List<Specialty> Specialties { get; set; } = new();
    public string? StateLicensedFacilityType { get; set; }
    public string? OtherTypeDescription { get; set; }
    public EntityStatus Status { get; set; } = EntityStatus.Active;
    public string? ContactName { get; set; }
    public string? ContactRole { get; set; }
    public string? ContactEmail { get; set; }
    public string? ContactPhone { get; set; }

    /// <summary>
    /// Locations and providers are shared, since each of them lists its own entities. A facility
    /// carries a single EntityId, so the Facilities list holds only this entity's facilities.
    /// </summary>
    public List<EntityLocation> Locations { get; set; } = new();
    public List<EntityProvider> Providers { get; set; } = new();
    public List<Facility> Facilities { get; set; } = new();
}
