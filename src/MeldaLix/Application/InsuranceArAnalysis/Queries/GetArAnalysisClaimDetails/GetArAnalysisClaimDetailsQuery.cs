/*
 * Pages through a session's claim rows, deserialized from the session on each call. Each row's
 * cells, computed figures and issues are mapped to a flat DTO.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisClaimDetails;

public record GetArAnalysisClaimDetailsQuery(Guid SessionId, int PageNumber, int PageSize) : IRequest<Result<ArAnalysisClaimDetailsResponse>>;

public record ArClaimDetailDto(int RowNumber, string ClaimId, string PatientName, string DateOfService, string PayerName, string PlanName,
    string CptCode, decimal BilledAmount, decimal PaidAmount, decimal AdjustmentAmount, decimal? ExpectedAmount, decimal? RecoverableAmount,
    IReadOnlyList<string> Issues);

public record ArAnalysisClaimDetailsResponse(IReadOnlyList<ArClaimDetailDto> Items, int PageNumber, int PageSize, int TotalCount, int TotalPages);

/// <summary>The session's claim lines a page at a time, with their figures (once computed) and issues.</summary>
public class GetArAnalysisClaimDetailsQueryHandler(ArWorkspace ws) : IRequestHandler<GetArAnalysisClaimDetailsQuery, Result<ArAnalysisClaimDetailsResponse>>
{
    public async Task<Result<ArAnalysisClaimDetailsResponse>> Handle(GetArAnalysisClaimDetailsQuery r, CancellationToken ct)
    {
        if (await ws.FindAsync(r.SessionId, ct) is not { } s) return Result.NotFound();
        // Page numbers below 1 become 1 and page sizes are clamped to 1–500, so a request for page
        // 0 with size 0 reads page 1 with size 1.
        int page = Math.Max(1, r.PageNumber), size = Math.Clamp(r.PageSize, 1, 500);
        var rows = ArWorkspace.Rows(s);
        // Rows are sorted by RowNumber before skipping, so pages do not depend on the order the
        // JSON holds; page 3 at size 50 returns the 101st to 150th rows in that order.
        var items = rows.OrderBy(x => x.RowNumber).Skip((page - 1) * size).Take(size).Select(Map).ToList();
        // TotalPages rounds up: 101 rows at size 50 give 3 pages, and no rows give 0.
        return new ArAnalysisClaimDetailsResponse(items, page, size, rows.Count, (int)Math.Ceiling(rows.Count / (double)size));
    }

    /// <summary>
    /// Missing amounts stay null in the DTO, and each issue is flattened to "Stage: Message".
    /// </summary>
    public static ArClaimDetailDto Map(ArClaimRow x) => new(x.RowNumber, x.Get("ClaimId"), x.Get("PatientName"), x.Get("DateOfService"),
        x.Get("PayerName"), x.Get("PlanName"), x.Get("CptCode"), x.Amount("BilledAmount"), x.Amount("PaidAmount"), x.Amount("AdjustmentAmount"),
        x.ExpectedAmount, x.RecoverableAmount, x.Issues.Select(i => $"{i.Stage}: {i.Message}").ToList());
}
