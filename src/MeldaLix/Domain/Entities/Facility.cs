/*
 * Holds a facility's name, type, address, ZIP and optional POS code, with an active flag that
 * starts true. The facility is tied to one entity through EntityId and its optional Entity
 * navigation.
 */
using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

/// <summary>A facility of the organization, belonging to one entity.</summary>
public partial class Facility : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public Guid EntityId { get; set; }
    public Entity? Entity { get; set; }
    public string Name { get; set; } = string.Empty;
    public string FacilityType { get; set; } = string.Empty;
    public string AddressLine1 { get; set; } = string.Empty;
    public string? AddressLine2 { get; set; }
    public string ZipCode { get; set; } = string.Empty;
    public string? PosCode { get; set; }
    public bool IsActive { get; set; } = true;
}
