/*
 * Carries paging, sorting, search and filter values for the location list. EntityId and
 * NotLinkedToEntityId narrow the list to locations that are linked, or not linked, to one entity.
 * Each null value leaves its filter out.
 */
using MediatR;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.EntityLocations.Queries.GetEntityLocations;

public record GetEntityLocationsQuery(
    Guid? EntityId,
    Guid? NotLinkedToEntityId,
    bool? IsActive,
    string? Search,
    string? SearchField,
    string? SearchFields,
    string? SortBy,
    string? SortOrder,
    string? FilterLocationName,
    LocationType? FilterLocationType,
    string? FilterPosCode,
    string? FilterPhysicalAddress,
    string? FilterCreatedBy,
    DateTime? FilterCreatedFrom,
    DateTime? FilterCreatedTo,
    int PageNumber,
    int PageSize) : IRequest<PaginatedList<EntityLocationListItemDto>>;
