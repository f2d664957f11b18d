using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>A rendering provider of the organization, linked to any number of its entities.</summary>
public partial class EntityProvider : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public string ProviderName { get; set; } = string.Empty;
    public string Npi { get; set; } = string.Empty;
    public string? Ssn { get; set; }
    public ProviderCredential Credential { get; set; }
    public Specialty? PrimarySpecialty { get; set; }
    public bool IsActive { get; set; } = true;

    public List<Entity> Entities { get; set; } = new();
}
