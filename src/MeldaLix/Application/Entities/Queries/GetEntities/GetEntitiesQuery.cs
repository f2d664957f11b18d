/*
 * Request for one page of entities. Each filter that is null or blank is skipped. Search and sort
 * names are matched against fixed field maps in the handler, and OrganizationId limits the results
 * to one organization.
 */
using MediatR;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Entities.Queries.GetEntities;

public record GetEntitiesQuery(
    EntityStatus? Status,
    string? Search,
    string? SearchField,
    string? SearchFields,
    string? SortBy,
    string? SortOrder,
    string? FilterLegalName,
    string? FilterDba,
    string? FilterTaxId,
    string? FilterGroupNpi,
    EntityType? FilterType,
    string? FilterCreatedBy,
    DateTime? FilterCreatedFrom,
    DateTime? FilterCreatedTo,
    Guid? OrganizationId,
    Guid? EntityProviderId,
    Guid? EntityLocationId,
    int PageNumber,
    int PageSize) : IRequest<PaginatedList<EntityListItemDto>>;
