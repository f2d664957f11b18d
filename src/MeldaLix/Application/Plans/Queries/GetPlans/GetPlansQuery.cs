/*
 * Lists one organization's plans a page at a time, with optional filters, text search and sorting.
 * The query is built in stages: entity filters, projection to PlanListItemDto, search over
 * projected columns, sort, then PaginatedList.CreateAsync. Search and sort run after the
 * projection, so they can use PayerName from the joined payer.
 */
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Payers.Models;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Plans.Queries.GetPlans;

/// <summary>
/// SearchField and SearchFields are both passed to QueryHelpers.Fields to choose the searched
/// columns.
/// </summary>
public record GetPlansQuery(
    Guid? PayerId, PayerStatus? Status, string? Search, string? SearchField, string? SearchFields, string? SortBy, string? SortOrder,
    Guid? OrganizationId, bool UnlinkedOnly, int PageNumber, int PageSize) : IRequest<PaginatedList<PlanListItemDto>>;

public class PlanListItemDto
{
    public Guid PlanId { get; set; }
    public string PlanName { get; set; } = string.Empty;
    public Guid? PayerId { get; set; }
    public string? PayerName { get; set; }
    public string? State { get; set; }
    public string? Aliases { get; set; }
    public string? PlanIdPrefix { get; set; }
    public PlanCategory? PlanCategory { get; set; }
    public string? PlanType { get; set; }
    public PayerStatus Status { get; set; }
    public DateTime CreatedOn { get; set; }
    public string? CreatedBy { get; set; }
}

public class GetPlansQueryHandler(IApplicationDbContext db) : IRequestHandler<GetPlansQuery, PaginatedList<PlanListItemDto>>
{
    public Task<PaginatedList<PlanListItemDto>> Handle(GetPlansQuery r, CancellationToken cancellationToken)
    {
        var q = db.Plans.AsNoTracking().Where(p => p.OrganizationId == r.OrganizationId);
        // PayerId and UnlinkedOnly combine with AND. Setting both returns no rows, since PayerId
        // cannot equal a value and null at once.
        if (r.PayerId is { } payerId) q = q.Where(p => p.PayerId == payerId);
        if (r.UnlinkedOnly) q = q.Where(p => p.PayerId == null);
        if (r.Status is { } status) q = q.Where(p => p.Status == status);

        var items = q.Select(p => new PlanListItemDto
        {
            PlanId = p.Id, PlanName = p.PlanName, PayerId = p.PayerId, PayerName = p.Payer != null ? p.Payer.PayerName : null,
            State = p.State, Aliases = p.Aliases, PlanIdPrefix = p.PlanIdPrefix, PlanCategory = p.PlanCategory, PlanType = p.PlanType,
            Status = p.Status, CreatedOn = p.CreatedAt, CreatedBy = p.CreatedBy
        });

        if (!string.IsNullOrWhiteSpace(r.Search))
        {
            // With no fields named, all six text columns are searched. Otherwise only those whose
            // lowercase key, such as "planname", is in the set.
            var f = QueryHelpers.Fields(r.SearchField, r.SearchFields);
            var pattern = QueryHelpers.Like(r.Search);
            // The flags are local booleans, so a column that was not chosen makes its branch false
            // for every row.
            bool all = f.Count == 0, name = all || f.Contains("planname"), payer = all || f.Contains("payername"),
                state = all || f.Contains("state"), alias = all || f.Contains("aliases"), prefix = all || f.Contains("planidprefix"),
                type = all || f.Contains("plantype");
            // ILike matches without regard to case. The null tests skip optional columns that hold
            // no value.
            items = items.Where(p => (name && EF.Functions.ILike(p.PlanName, pattern))
                || (payer && p.PayerName != null && EF.Functions.ILike(p.PayerName, pattern))
                || (state && p.State != null && EF.Functions.ILike(p.State, pattern))
                || (alias && p.Aliases != null && EF.Functions.ILike(p.Aliases, pattern))
                || (prefix && p.PlanIdPrefix != null && EF.Functions.ILike(p.PlanIdPrefix, pattern))
                || (type && p.PlanType != null && EF.Functions.ILike(p.PlanType, pattern)));
        }

        // Sort keys are matched in lowercase. A missing or unknown key falls back to newest first,
        // and PlanId breaks ties so rows sharing a CreatedOn keep one order across pages.
        items = (r.SortBy ?? string.Empty).ToLowerInvariant() switch
        {
            "planname" => QueryHelpers.Sort(items, p => p.PlanName, r.SortOrder),
            "payername" => QueryHelpers.Sort(items, p => p.PayerName, r.SortOrder),
            "state" => QueryHelpers.Sort(items, p => p.State, r.SortOrder),
            "aliases" => QueryHelpers.Sort(items, p => p.Aliases, r.SortOrder),
            "planidprefix" => QueryHelpers.Sort(items, p => p.PlanIdPrefix, r.SortOrder),
            "plancategory" => QueryHelpers.Sort(items, p => p.PlanCategory, r.SortOrder),
            "plantype" => QueryHelpers.Sort(items, p => p.PlanType, r.SortOrder),
            "status" => QueryHelpers.Sort(items, p => p.Status, r.SortOrder),
            "createdby" => QueryHelpers.Sort(items, p => p.CreatedBy, r.SortOrder),
            "createdon" => QueryHelpers.Sort(items, p => p.CreatedOn, r.SortOrder),
            _ => items.OrderByDescending(p => p.CreatedOn).ThenBy(p => p.PlanId)
        };
        // Handle is not async; it returns CreateAsync's task directly.
        return PaginatedList<PlanListItemDto>.CreateAsync(items, r.PageNumber, r.PageSize, cancellationToken);
    }
}
