/*
 * One row of the provider list, filled by the list query with the provider's fields, its link
 * count, the legal names of its linked entities and its creation data.
 */
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.EntityProviders.Queries.GetEntityProviders;

public class EntityProviderListItemDto
{
    public Guid Id { get; set; }
    public string ProviderName { get; set; } = string.Empty;
    public string Npi { get; set; } = string.Empty;
    public string? Ssn { get; set; }
    public ProviderCredential Credential { get; set; }
    public Specialty? PrimarySpecialty { get; set; }
    public bool IsActive { get; set; }
    /// <summary>Number of entities the provider is linked to.</summary>
    public int LinkedFacilitiesCount { get; set; }
    public List<string> EntityNames { get; set; } = new();
    public DateTime CreatedAt { get; set; }
    public string? CreatedBy { get; set; }
}
