using System.Text;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.FeeSchedules;

namespace MeldaLix.Infrastructure.Services;

/// <summary>Custom lines from a CSV (the template) or an XLSX sheet with the same header row; service type codes are pipe-delimited.</summary>
public class CustomFeeScheduleParser : ICustomFeeScheduleParser
{
    private static readonly string[] Columns = ["payerName", "placeOfServiceId", "serviceTypeCodes", "amountCharged", "amountAllowed", "notes"];

    public Task<FileDto> GetTemplateAsync(CancellationToken cancellationToken) =>
        Task.FromResult(new FileDto(Encoding.UTF8.GetBytes(string.Join(",", Columns) + "\r\n"), "text/csv", "custom_fee_schedule_template.csv"));

    public Task<CustomFeeScheduleParseResult> ParseAsync(Stream file, string fileName, CancellationToken cancellationToken)
    {
        var lines = new List<CustomFeeScheduleLine>();
        var errors = new List<string>();
        var (rows, error) = fileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)
            ? ([], "PDF files cannot be read; use the CSV template or an .xlsx file.")
            : FeeScheduleFiles.ReadChecked(file, fileName, ["payerName"]);
        if (error != null)
            return Task.FromResult(new CustomFeeScheduleParseResult(lines, [error]));
        foreach (var row in rows)
        {
            var rowErrors = new List<string>();
            if (row.Get("payerName").Length == 0) rowErrors.Add("payerName is required");
            var charged = FeeScheduleFiles.Number(row, "amountCharged", rowErrors);
            var allowed = FeeScheduleFiles.Number(row, "amountAllowed", rowErrors);
            if (charged < 0 || allowed < 0) rowErrors.Add("Amounts must not be negative");
            errors.AddRange(rowErrors.Select(e => $"Row {row.RowNumber}: {e}"));
            lines.Add(new CustomFeeScheduleLine(row.Get("payerName"), row.Get("placeOfServiceId") is { Length: > 0 } pos ? pos : null,
                row.Get("serviceTypeCodes").Split('|', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).ToList(),
                charged, allowed, row.Get("notes") is { Length: > 0 } notes ? notes : null));
        }
        return Task.FromResult(new CustomFeeScheduleParseResult(lines, errors));
    }
}
