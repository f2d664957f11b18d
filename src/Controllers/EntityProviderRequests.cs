/*
 * Declares immutable positional records as request bodies, typed with the imported credential and
 * specialty enums.
 */
using MeldaLix.Domain.Enums;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// Only Ssn and PrimarySpecialty may be null.
/// </summary>
public record UpdateEntityProviderRequest(
    Guid[] EntityIds,
    string ProviderName,
    string Npi,
    string? Ssn,
    ProviderCredential Credential,
    Specialty? PrimarySpecialty,
    bool IsActive);

public record LinkEntityProvidersRequest(Guid[] EntityProviderIds);
