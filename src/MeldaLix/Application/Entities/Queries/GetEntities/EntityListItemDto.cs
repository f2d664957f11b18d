/*
 * Row shape for the paged entity list. It holds the identifying fields, status and specialties,
 * the counts of linked locations and providers worked out in the query, and who created the entity
 * and when.
 */
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Entities.Queries.GetEntities;

public class EntityListItemDto
{
    public Guid Id { get; set; }
    public string LegalName { get; set; } = string.Empty;
    public string? Dba { get; set; }
    public string? GroupNpi { get; set; }
    public string TaxId { get; set; } = string.Empty;
    public EntityType Type { get; set; }
    public List<Specialty> Specialties { get; set; } = new();
    public EntityStatus Status { get; set; }
    public int LocationsCount { get; set; }
    public int ProvidersCount { get; set; }
    public DateTime CreatedAt { get; set; }
    public string? CreatedBy { get; set; }
}
