using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Lookups.Queries.GetProvidersLookup;

/// <summary>A rendering provider as the entity-providers dropdown lists it.</summary>
public record EntityProviderLookupDto(Guid Id, string ProviderName, string Npi, ProviderCredential Credential);
