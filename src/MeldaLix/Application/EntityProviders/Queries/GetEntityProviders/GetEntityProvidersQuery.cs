/*
 * Paged list request for providers, with optional entity link filters, free-text search, sort key
 * and order, and per-column filters. FilterProviderType is compared against the credential.
 */
using MediatR;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.EntityProviders.Queries.GetEntityProviders;

public record GetEntityProvidersQuery(
    Guid? EntityId,
    Guid? NotLinkedToEntityId,
    bool? IsActive,
    string? Search,
    string? SearchField,
    string? SearchFields,
    string? SortBy,
    string? SortOrder,
    string? FilterProviderName,
    string? FilterNpi,
    ProviderCredential? FilterProviderType,
    Specialty? FilterPrimarySpecialty,
    string? FilterCreatedBy,
    DateTime? FilterCreatedFrom,
    DateTime? FilterCreatedTo,
    int PageNumber,
    int PageSize) : IRequest<PaginatedList<EntityProviderListItemDto>>;
