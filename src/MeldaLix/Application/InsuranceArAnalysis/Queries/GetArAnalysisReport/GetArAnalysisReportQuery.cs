/*
 * Builds the financial report of a completed session from its claim rows: totals over all rows, a
 * per-payer breakdown, and every issue ordered by stage then row. Build returns null before
 * completion, and the handler turns that, like a missing session, into NotFound.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisReport;

public record GetArAnalysisReportQuery(Guid SessionId) : IRequest<Result<ArAnalysisReportDto>>;

public record ArPayerSummaryDto(string PayerName, int Claims, int Lines, decimal Billed, decimal Paid, decimal OutstandingBalance, decimal Recoverable);

public record ArStageIssueDto(ArAnalysisPipelineStage Stage, int RowNumber, string ClaimId, string Message);

public record ArAnalysisReportDto(Guid SessionId, string PracticeName, DateTimeOffset? ProcessedAt, string? ProcessedBy,
    FeeScheduleApplicationMode? FsMode, decimal? CommercialMedicareMultiplierPct, int TotalClaims, int TotalLines, decimal TotalBilled,
    decimal TotalPaid, decimal TotalAdjustments, decimal OutstandingBalance, decimal ExpectedAmount, decimal RecoverableAmount,
    IReadOnlyList<ArPayerSummaryDto> ByPayer, IReadOnlyList<ArStageIssueDto> Issues)
{
    /// <summary>The report of a completed session, or null while the analysis is not complete.</summary>
    public static ArAnalysisReportDto? Build(ARAnalysisSession s)
    {
        if (s.Status != ArAnalysisSessionStatus.Completed) return null;
        var rows = ArWorkspace.Rows(s);
        decimal Sum(IEnumerable<ArClaimRow> x, Func<ArClaimRow, decimal> f) => x.Sum(f);
        // Balance is billed minus paid minus adjustments, floored at zero per row: 100 billed, 80
        // paid and 30 adjusted give 0, not -10.
        decimal Balance(ArClaimRow x) => Math.Max(0, x.Amount("BilledAmount") - x.Amount("PaidAmount") - x.Amount("AdjustmentAmount"));
        // Rows group by the resolved payer when one is set, else by the raw PayerName cell. Claims
        // counts distinct ClaimIds and Lines counts rows.
        var byPayer = rows.GroupBy(x => x.Payer ?? x.Get("PayerName")).OrderBy(g => g.Key).Select(g => new ArPayerSummaryDto(g.Key,
            g.Select(x => x.Get("ClaimId")).Distinct().Count(), g.Count(), Sum(g, x => x.Amount("BilledAmount")), Sum(g, x => x.Amount("PaidAmount")),
            Sum(g, Balance), Sum(g, x => x.RecoverableAmount ?? 0))).ToList();
        // Every issue of every row is listed, sorted by stage and then by row number.
        var issues = rows.SelectMany(x => x.Issues.Select(i => new ArStageIssueDto(i.Stage, x.RowNumber, x.Get("ClaimId"), i.Message)))
            .OrderBy(i => i.Stage).ThenBy(i => i.RowNumber).ToList();
        // Rows with no expected or recoverable amount count as zero in those totals.
        return new ArAnalysisReportDto(s.Id, s.PracticeName, s.ProcessedAt, s.ProcessedBy, s.FsMode, s.CommercialMedicareMultiplierPct,
            rows.Select(x => x.Get("ClaimId")).Distinct().Count(), rows.Count, Sum(rows, x => x.Amount("BilledAmount")), Sum(rows, x => x.Amount("PaidAmount")),
            Sum(rows, x => x.Amount("AdjustmentAmount")), Sum(rows, Balance), Sum(rows, x => x.ExpectedAmount ?? 0), Sum(rows, x => x.RecoverableAmount ?? 0),
            byPayer, issues);
    }
}

public class GetArAnalysisReportQueryHandler(ArWorkspace ws) : IRequestHandler<GetArAnalysisReportQuery, Result<ArAnalysisReportDto>>
{
    public async Task<Result<ArAnalysisReportDto>> Handle(GetArAnalysisReportQuery request, CancellationToken ct) =>
        await ws.FindAsync(request.SessionId, ct) is { } s && ArAnalysisReportDto.Build(s) is { } report ? report : Result.NotFound();
}
