/*
 * Lists all organizations a page at a time, sorted by name and projected to OrganizationDto.
 */
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;

namespace MeldaLix.Application.Organizations.Queries.GetOrganizations;

public record OrganizationDto(Guid Id, string Name, string? Industry, string? City, string? State, string? LogoUrl, DateTime CreatedAt);

public record GetOrganizationsQuery(int PageNumber, int PageSize) : IRequest<PaginatedList<OrganizationDto>>;

public class GetOrganizationsQueryHandler(IApplicationDbContext context) : IRequestHandler<GetOrganizationsQuery, PaginatedList<OrganizationDto>>
{
    /// <summary>
    /// No organization or user filter applies. CreateAsync pages the ordered query by PageNumber
    /// and PageSize. Equal names have no tie-breaker, so their order across pages may shift.
    /// </summary>
    public Task<PaginatedList<OrganizationDto>> Handle(GetOrganizationsQuery request, CancellationToken ct) =>
        PaginatedList<OrganizationDto>.CreateAsync(context.Organizations.OrderBy(o => o.Name)
            .Select(o => new OrganizationDto(o.Id, o.Name, o.Industry, o.City, o.State, o.LogoUrl, o.CreatedAt)),
            request.PageNumber, request.PageSize, ct);
}
