/*
 * Paged list request for facilities, with optional organization and entity filters, free-text
 * search, sort, per-column filters and a creation date range.
 */
using MediatR;
using MeldaLix.Application.Common.Models;

namespace MeldaLix.Application.Facilities.Queries.GetFacilities;

public record GetFacilitiesQuery(
    Guid? OrganizationId,
    Guid? EntityId,
    bool? IsActive,
    string? Search,
    string? SearchField,
    string? SearchFields,
    string? SortBy,
    string? SortOrder,
    string? FilterName,
    string? FilterFacilityType,
    string? FilterAddress,
    string? FilterPosCode,
    string? FilterCreatedBy,
    DateTime? FilterCreatedFrom,
    DateTime? FilterCreatedTo,
    int PageNumber,
    int PageSize) : IRequest<PaginatedList<FacilityListItemDto>>;
