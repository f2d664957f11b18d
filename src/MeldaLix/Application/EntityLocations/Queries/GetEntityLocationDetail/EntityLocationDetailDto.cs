/*
 * Holds the full editable state of one location, with its links as entity ids only, in the shape
 * an edit form can load.
 */
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.EntityLocations.Queries.GetEntityLocationDetail;

public class EntityLocationDetailDto
{
    public Guid Id { get; set; }
    public List<Guid> EntityIds { get; set; } = new();
    public string LocationName { get; set; } = string.Empty;
    public LocationType LocationType { get; set; }
    public string? PosCode { get; set; }
    public string? PhysicalAddress { get; set; }
    public bool IsActive { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}
