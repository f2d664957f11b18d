/*
 * Renders a completed session's report as a plain-text PDF. It builds one list of lines from the
 * title, the shared summary lines, one line per payer and one per issue, then lays them out in
 * Helvetica on A4 pages. A missing session or an unbuildable report yields NotFound.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.InsuranceArAnalysis.Commands.ExportArAnalysisFullReport;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisReport;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.ExportArAnalysisFullReportPdf;

/// <summary>The completed report as a PDF: summary, payers and issues as text lines.</summary>
public record ExportArAnalysisFullReportPdfCommand(Guid SessionId) : IRequest<Result<FileDto>>;

public class ExportArAnalysisFullReportPdfCommandHandler(ArWorkspace ws) : IRequestHandler<ExportArAnalysisFullReportPdfCommand, Result<FileDto>>
{
    public async Task<Result<FileDto>> Handle(ExportArAnalysisFullReportPdfCommand request, CancellationToken ct)
    {
        if (await ws.FindAsync(request.SessionId, ct) is not { } s || ArAnalysisReportDto.Build(s) is not { } report) return Result.NotFound();
        var lines = new List<string> { "Insurance AR Analysis Report", "" };
        lines.AddRange(ArReportText.Summary(report).Select(x => $"{x.Label}: {x.Value}"));
        lines.Add("");
        lines.Add("By payer (claims / billed / paid / outstanding / recoverable)");
        // Amounts print with two decimals. Payer line counts are left out here, unlike the
        // workbook's Payers sheet.
        lines.AddRange(report.ByPayer.Select(p => $"{p.PayerName}: {p.Claims} / {p.Billed:0.00} / {p.Paid:0.00} / {p.OutstandingBalance:0.00} / {p.Recoverable:0.00}"));
        lines.Add("");
        lines.Add("Issues");
        lines.AddRange(report.Issues.Select(i => $"{i.Stage}, row {i.RowNumber}, claim {i.ClaimId}: {i.Message}"));

        var builder = new PdfDocumentBuilder();
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        // Each page takes 50 lines, starting at y = 800 and stepping 15 points down, so a full
        // page's last line sits at 800 − 49 × 15 = 65.
        foreach (var page in lines.Chunk(50))
        {
            var pdfPage = builder.AddPage(PageSize.A4);
            var y = 800.0;
            foreach (var line in page)
            {
                // Characters outside printable ASCII, space through tilde, are replaced with '?'
                // before drawing. Lines longer than 110 characters are cut rather than wrapped.
                var text = new string(line.Select(ch => ch is >= ' ' and <= '~' ? ch : '?').ToArray());
                pdfPage.AddText(text.Length > 110 ? text[..110] : text, 10, new PdfPoint(40, y), font);
                y -= 15;
            }
        }
        return new FileDto(builder.Build(), "application/pdf", $"ArAnalysisReport-{s.Id:N}.pdf");
    }
}
