/*
 * Full read model of one entity for a detail view. It carries every stored field, the IDs of the
 * linked locations and providers rather than their data, and the creation and update times.
 * UpdatedAt is nullable, so it stays empty when the stored entity has no update time.
 */
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Entities.Queries.GetEntityDetail;

public class EntityDetailDto
{
    public Guid Id { get; set; }
    public Guid OrganizationId { get; set; }
    public string LegalName { get; set; } = string.Empty;
    public string? Dba { get; set; }
    public string? GroupNpi { get; set; }
    public string TaxId { get; set; } = string.Empty;
    public EntityType Type { get; set; }
    public List<Specialty> Specialties { get; set; } = new();
    public string? StateLicensedFacilityType { get; set; }
    public string? OtherTypeDescription { get; set; }
    public EntityStatus Status { get; set; }
    public string? ContactName { get; set; }
    public string? ContactRole { get; set; }
    public string? ContactEmail { get; set; }
    public string? ContactPhone { get; set; }
    /// <summary>
    /// Only IDs are listed here, so a caller that needs location or provider details has to query
    /// for them separately.
    /// </summary>
    public List<Guid> LocationIds { get; set; } = new();
    public List<Guid> ProviderIds { get; set; } = new();
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}
