/*
 * Builds the paged payer list for one organization as a single composed query. Column filters
 * narrow the set with AND. A free-text search then ORs one pattern across the chosen fields, and
 * one sort is applied. Rows are projected to list DTOs, with plan names joined, before
 * PaginatedList pages them. The organization comes from the request, not from the
 * current-organization provider.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Payers.Models;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Payers.Queries.GetPayers;

public record GetPayersQuery(
    PayerStatus? Status, string? SearchText, string? SearchField, string? SearchFields, string? SortBy, string? SortOrder,
    string? FilterPayerName, string? FilterPayerAliases, PayerEntityType? FilterPayerEntityType, PlanCategory? FilterInsuranceSubCategory,
    string? FilterCreatedBy, DateTime? FilterCreatedFrom, DateTime? FilterCreatedTo, Guid? OrganizationId, int PageNumber, int PageSize)
    : IRequest<PaginatedList<PayerListItemDto>>;

public class PayerListItemDto
{
    public Guid PayerId { get; set; }
    public string PayerName { get; set; } = string.Empty;
    public PayerEntityType PayerEntityType { get; set; }
    public PlanCategory? InsuranceSubCategory { get; set; }
    public string Aliases { get; set; } = string.Empty;
    public PayerStatus Status { get; set; }
    /// <summary>
    /// Filled in the projection with the payer's plan names in name order, joined by a comma and a
    /// space, such as "Gold, Silver".
    /// </summary>
    public string CurrentPlanNames { get; set; } = string.Empty;
    public DateTime CreatedOn { get; set; }
    public string? CreatedBy { get; set; }
}

public class GetPayersQueryHandler(IApplicationDbContext db) : IRequestHandler<GetPayersQuery, PaginatedList<PayerListItemDto>>
{
    public Task<PaginatedList<PayerListItemDto>> Handle(GetPayersQuery r, CancellationToken cancellationToken)
    {
        var q = db.Payers.AsNoTracking().Where(p => p.OrganizationId == r.OrganizationId);
        if (r.Status is { } status) q = q.Where(p => p.Status == status);
        if (r.FilterPayerEntityType is { } et) q = q.Where(p => p.EntityType == et);
        if (r.FilterInsuranceSubCategory is { } sc) q = q.Where(p => p.InsuranceSubCategory == sc);
        // Name, alias and creator filters are contains matches through QueryHelpers.Like and
        // ILIKE, so case is ignored and %, _ and backslash in the input match literally.
        if (!string.IsNullOrWhiteSpace(r.FilterPayerName)) q = q.Where(p => EF.Functions.ILike(p.PayerName, QueryHelpers.Like(r.FilterPayerName)));
        if (!string.IsNullOrWhiteSpace(r.FilterPayerAliases)) q = q.Where(p => EF.Functions.ILike(p.Aliases, QueryHelpers.Like(r.FilterPayerAliases)));
        if (!string.IsNullOrWhiteSpace(r.FilterCreatedBy)) q = q.Where(p => p.CreatedBy != null && EF.Functions.ILike(p.CreatedBy, QueryHelpers.Like(r.FilterCreatedBy)));
        // The from bound is converted with ToUniversalTime before the comparison, while the end
        // bound comes from CreatedEnd.
        if (r.FilterCreatedFrom is { } from) q = q.Where(p => p.CreatedAt >= from.ToUniversalTime());
        if (r.FilterCreatedTo is { } to) q = q.Where(p => p.CreatedAt < CodeSetQueryExtensions.CreatedEnd(to));

        if (!string.IsNullOrWhiteSpace(r.SearchText))
        {
            // Field names are matched lower-cased. With no names given, every field is searched; a
            // set that names only unknown fields turns all four flags off, and the search then
            // matches no row.
            var f = QueryHelpers.Fields(r.SearchField, r.SearchFields);
            var pattern = QueryHelpers.Like(r.SearchText);
            bool all = f.Count == 0, name = all || f.Contains("payername"), alias = all || f.Contains("aliases"),
                plans = all || f.Contains("currentplannames"), by = all || f.Contains("createdby");
            // The flags are plain booleans captured in the query, so a branch whose field is not
            // selected is false. The plan branch matches a payer when any of its plans' names
            // fits.
            q = q.Where(p => (name && EF.Functions.ILike(p.PayerName, pattern)) || (alias && EF.Functions.ILike(p.Aliases, pattern))
                || (plans && p.Plans.Any(x => EF.Functions.ILike(x.PlanName, pattern))) || (by && p.CreatedBy != null && EF.Functions.ILike(p.CreatedBy, pattern)));
        }

        // The sort name is lower-cased before matching. currentplannames sorts by each payer's
        // alphabetically first plan name. An unknown or missing name gives newest first, with Id
        // breaking ties.
        q = (r.SortBy ?? string.Empty).ToLowerInvariant() switch
        {
            "payerid" => QueryHelpers.Sort(q, p => p.Id, r.SortOrder),
            "payername" => QueryHelpers.Sort(q, p => p.PayerName, r.SortOrder),
            "payerentitytype" => QueryHelpers.Sort(q, p => p.EntityType, r.SortOrder),
            "insurancesubcategory" => QueryHelpers.Sort(q, p => p.InsuranceSubCategory, r.SortOrder),
            "aliases" => QueryHelpers.Sort(q, p => p.Aliases, r.SortOrder),
            "status" => QueryHelpers.Sort(q, p => p.Status, r.SortOrder),
            "currentplannames" => QueryHelpers.Sort(q, p => p.Plans.Min(x => x.PlanName), r.SortOrder),
            "createdby" => QueryHelpers.Sort(q, p => p.CreatedBy, r.SortOrder),
            "createdon" => QueryHelpers.Sort(q, p => p.CreatedAt, r.SortOrder),
            _ => q.OrderByDescending(p => p.CreatedAt).ThenBy(p => p.Id)
        };

        var items = q.Select(p => new PayerListItemDto
        {
            PayerId = p.Id, PayerName = p.PayerName, PayerEntityType = p.EntityType, InsuranceSubCategory = p.InsuranceSubCategory,
            Aliases = p.Aliases, Status = p.Status, CreatedOn = p.CreatedAt, CreatedBy = p.CreatedBy,
            CurrentPlanNames = string.Join(", ", p.Plans.OrderBy(x => x.PlanName).Select(x => x.PlanName))
        });
        return PaginatedList<PayerListItemDto>.CreateAsync(items, r.PageNumber, r.PageSize, cancellationToken);
    }
}
