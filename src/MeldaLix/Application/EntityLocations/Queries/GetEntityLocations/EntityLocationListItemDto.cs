/*
 * Holds one row of the location list; EntityNames holds the legal names of the entities linked to
 * the location.
 */
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.EntityLocations.Queries.GetEntityLocations;

public class EntityLocationListItemDto
{
    public Guid Id { get; set; }
    public string LocationName { get; set; } = string.Empty;
    public LocationType LocationType { get; set; }
    public string? PosCode { get; set; }
    public string? PhysicalAddress { get; set; }
    public bool IsActive { get; set; }
    public List<string> EntityNames { get; set; } = new();
    public DateTime CreatedAt { get; set; }
    public string? CreatedBy { get; set; }
}
