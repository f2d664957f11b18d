using MeldaLix.Domain.Enums;

namespace MeldaLix.Api.Controllers;

// ── Request bodies ────────────────────────────────────────────────────────────

public record CreateEntityProviderRequest(
    Guid[] EntityIds,
    string ProviderName,
    string Npi,
    string Ssn,
    ProviderCredential Credential,
    Specialty? PrimarySpecialty,
    bool   IsActive = true);
