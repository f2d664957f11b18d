/*
 * Exports a completed session's report as an .xlsx workbook with Summary, Payers, Claims and
 * Issues sheets. It also holds ArReportText, the label/value summary lines that the PDF export
 * reuses. Each sheet is first written alone by ArSheet.Write, reopened as a workbook and copied
 * into the combined one, so every sheet takes whatever layout ArSheet.Write gives it. A missing
 * session and one whose report cannot be built both yield NotFound.
 */
using ClosedXML.Excel;
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisClaimDetails;
using MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisReport;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.ExportArAnalysisFullReport;

/// <summary>The completed report as a workbook: summary, payers, claim lines and issues.</summary>
public record ExportArAnalysisFullReportCommand(Guid SessionId) : IRequest<Result<FileDto>>;

public class ExportArAnalysisFullReportCommandHandler(ArWorkspace ws) : IRequestHandler<ExportArAnalysisFullReportCommand, Result<FileDto>>
{
    public async Task<Result<FileDto>> Handle(ExportArAnalysisFullReportCommand request, CancellationToken ct)
    {
        if (await ws.FindAsync(request.SessionId, ct) is not { } s || ArAnalysisReportDto.Build(s) is not { } report) return Result.NotFound();
        using var workbook = new XLWorkbook();
        // Each call round-trips through bytes. ArSheet.Write makes a one-sheet file, which is
        // reopened from memory, and its first worksheet is copied in under the given name. The
        // temporary workbook is disposed after every copy.
        void Sheet(string name, IEnumerable<string> headers, IEnumerable<IEnumerable<object?>> rows)
        {
            using var part = new XLWorkbook(new MemoryStream(ArSheet.Write(name, headers, rows)));
            part.Worksheet(1).CopyTo(workbook, name);
        }
        // Sheet order in the file follows these calls: Summary, Payers, Claims, Issues.
        Sheet("Summary", ["Item", "Value"], ArReportText.Summary(report).Select(x => new object?[] { x.Label, x.Value }));
        Sheet("Payers", ["Payer", "Claims", "Lines", "Billed", "Paid", "Outstanding", "Recoverable"],
            report.ByPayer.Select(p => new object?[] { p.PayerName, p.Claims, p.Lines, p.Billed, p.Paid, p.OutstandingBalance, p.Recoverable }));
        // Claim lines come from the session's stored rows, not from the report, and are mapped
        // with the claim-details query's Map so both views show the same fields. All of a line's
        // issues are joined with single spaces into one cell.
        Sheet("Claims", ["Row", "ClaimId", "Patient", "DateOfService", "Payer", "Plan", "CptCode", "Billed", "Paid", "Adjustment", "Expected", "Recoverable", "Issues"],
            ArWorkspace.Rows(s).Select(GetArAnalysisClaimDetailsQueryHandler.Map).Select(c => new object?[] { c.RowNumber, c.ClaimId, c.PatientName,
                c.DateOfService, c.PayerName, c.PlanName, c.CptCode, c.BilledAmount, c.PaidAmount, c.AdjustmentAmount, c.ExpectedAmount, c.RecoverableAmount,
                string.Join(" ", c.Issues) }));
        Sheet("Issues", ["Stage", "Row", "ClaimId", "Issue"], report.Issues.Select(i => new object?[] { i.Stage.ToString(), i.RowNumber, i.ClaimId, i.Message }));
        using var stream = new MemoryStream();
        workbook.SaveAs(stream);
        // The session Id is formatted with N, 32 hex digits without hyphens, so the file name has
        // no extra punctuation.
        return new FileDto(stream.ToArray(), ArSheet.XlsxType, $"ArAnalysisReport-{s.Id:N}.xlsx");
    }
}

/// <summary>The report's headline figures as label/value lines, shared by the workbook and the PDF.</summary>
public static class ArReportText
{
    /// <summary>
    /// ProcessedAt is written as yyyy-MM-dd HH:mm followed by UTC. When it is null, the
    /// concatenation still yields " UTC", because a null string joins as empty. A null FsMode gives
    /// a null value, and the Issues line shows the count of issues.
    /// </summary>
    public static IEnumerable<(string Label, object? Value)> Summary(ArAnalysisReportDto r) =>
    [
        ("Practice", r.PracticeName), ("Processed", r.ProcessedAt?.ToString("yyyy-MM-dd HH:mm") + " UTC"), ("Processed by", r.ProcessedBy),
        ("Fee schedule mode", r.FsMode?.ToString()), ("Commercial % of Medicare", r.CommercialMedicareMultiplierPct),
        ("Claims", r.TotalClaims), ("Lines", r.TotalLines), ("Billed", r.TotalBilled), ("Paid", r.TotalPaid), ("Adjustments", r.TotalAdjustments),
        ("Outstanding balance", r.OutstandingBalance), ("Expected", r.ExpectedAmount), ("Recoverable", r.RecoverableAmount), ("Issues", r.Issues.Count)
    ];
}
