using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>A service location of the organization, linked to any number of its entities.</summary>
public partial class EntityLocation : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public string LocationName { get; set; } = string.Empty;
    public LocationType LocationType { get; set; }
    public string? PosCode { get; set; }
    public string? PhysicalAddress { get; set; }
    public bool IsActive { get; set; } = true;

    public List<Entity> Entities { get; set; } = new();
}
