/*
 * Detail of a single provider as the detail query fills it: the editable fields, the ids of linked
 * entities, and creation and optional update timestamps.
 */
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.EntityProviders.Queries.GetEntityProviderDetail;

public class EntityProviderDetailDto
{
    public Guid Id { get; set; }
    public List<Guid> EntityIds { get; set; } = new();
    public string ProviderName { get; set; } = string.Empty;
    public string Npi { get; set; } = string.Empty;
    public string? Ssn { get; set; }
    public ProviderCredential Credential { get; set; }
    public Specialty? PrimarySpecialty { get; set; }
    public bool IsActive { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}
