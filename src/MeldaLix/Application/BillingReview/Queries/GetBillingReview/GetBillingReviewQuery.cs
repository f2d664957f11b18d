/*
 * Builds one page of an account's billing lines within an inclusive service-date window, plus
 * totals over every matching line. The same filtered query runs twice: once for the amount columns
 * of all lines, and once for the page's full rows. Balance and status are then computed in memory.
 */
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.BillingReview.Queries.GetBillingReview;

public record GetBillingReviewQuery(int PatientAccountHeaderId, DateOnly FromDate, DateOnly ToDate, int Page, int PageSize)
    : IRequest<PagedBillingReviewResult>;

public record BillingReviewLineDto(Guid Id, DateOnly ServiceDate, string CptCode, string? PayerName,
    decimal ChargeAmount, decimal PaidAmount, decimal WriteOffAmount, decimal Balance, string Status);

public record PagedBillingReviewResult(IReadOnlyList<BillingReviewLineDto> Items, int Page, int PageSize, int TotalCount, int TotalPages,
    decimal TotalCharges, decimal TotalPaid, decimal TotalWrittenOff, int WrittenOffLines);

/// <summary>The account's billed lines in the date window, newest first, each with a status; written-off lines are counted.</summary>
public class GetBillingReviewQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider org)
    : IRequestHandler<GetBillingReviewQuery, PagedBillingReviewResult>
{
    public async Task<PagedBillingReviewResult> Handle(GetBillingReviewQuery r, CancellationToken cancellationToken)
    {
        var orgId = await org.GetCurrentOrganizationIdAsync(cancellationToken);
        // A page below 1 becomes 1, and size is held to 1..500, so PageSize 0 gives 1 and 1000
        // gives 500.
        int page = Math.Max(1, r.Page), size = Math.Clamp(r.PageSize, 1, 500);
        var q = db.BillingLines.AsNoTracking().Where(l => l.OrganizationId == orgId && l.PatientAccountHeaderId == r.PatientAccountHeaderId
            && l.ServiceDate >= r.FromDate && l.ServiceDate <= r.ToDate);
        var all = await q.Select(l => new { l.ChargeAmount, l.PaidAmount, l.WriteOffAmount }).ToListAsync(cancellationToken);
        // CPT code breaks ties within a date so pages stay stable; page 3 at size 50 skips 100
        // lines.
        var lines = await q.OrderByDescending(l => l.ServiceDate).ThenBy(l => l.CptCode).Skip((page - 1) * size).Take(size).ToListAsync(cancellationToken);
        var items = lines.Select(l =>
        {
            var balance = l.ChargeAmount - l.PaidAmount - l.WriteOffAmount;
            // Any write-off wins; otherwise a zero or negative balance is Paid. For example,
            // charge 100, paid 40 and no write-off give a balance of 60 and PartiallyPaid.
            var status = l.WriteOffAmount > 0 ? "WrittenOff" : balance <= 0 ? "Paid" : l.PaidAmount > 0 ? "PartiallyPaid" : "Open";
            return new BillingReviewLineDto(l.Id, l.ServiceDate, l.CptCode, l.PayerName, l.ChargeAmount, l.PaidAmount, l.WriteOffAmount, balance, status);
        }).ToList();
        // Counts and sums come from all matching lines, not just the page; 101 lines at size 50
        // give 3 pages, and no lines give 0.
        return new PagedBillingReviewResult(items, page, size, all.Count, (int)Math.Ceiling(all.Count / (double)size),
            all.Sum(l => l.ChargeAmount), all.Sum(l => l.PaidAmount), all.Sum(l => l.WriteOffAmount), all.Count(l => l.WriteOffAmount > 0));
    }
}
