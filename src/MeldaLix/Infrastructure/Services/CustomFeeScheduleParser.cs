/*
 * Turns an uploaded custom fee schedule into lines plus row errors, and serves an empty CSV
 * template with the expected header. ParseAsync reads the file through ArWorkspace and ArSheet,
 * finds each column by header name regardless of case or order, and builds one line per data row.
 * Rows with errors are still returned as lines, alongside their messages.
 */
using System.Text;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.InsuranceArAnalysis.Common;

namespace MeldaLix.Infrastructure.Services;

/// <summary>Custom lines from a CSV (the template) or an XLSX sheet with the same header row; service type codes are pipe-delimited.</summary>
public class CustomFeeScheduleParser : ICustomFeeScheduleParser
{
    /// <summary>
    /// This order sets the template header. Uploads are matched by header text, so their column
    /// order does not matter.
    /// </summary>
    private static readonly string[] Columns = ["payerName", "placeOfServiceId", "serviceTypeCodes", "amountCharged", "amountAllowed", "notes"];

    public Task<FileDto> GetTemplateAsync(CancellationToken cancellationToken) =>
        Task.FromResult(new FileDto(Encoding.UTF8.GetBytes(string.Join(",", Columns) + "\r\n"), "text/csv", "custom_fee_schedule_template.csv"));

    public async Task<CustomFeeScheduleParseResult> ParseAsync(Stream file, string fileName, CancellationToken cancellationToken)
    {
        List<(int Number, string[] Cells)> table;
        try
        {
            table = ArSheet.ReadTable(await ArWorkspace.BytesAsync(file, cancellationToken), fileName);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any read failure other than cancellation ends here, with no lines and one file-level
            // error.
            return new CustomFeeScheduleParseResult([], [$"'{fileName}' is not a readable .csv or .xlsx file."]);
        }
        // An empty table gives a default tuple whose Cells is null, so the header is empty and
        // every column index is -1.
        var header = table.FirstOrDefault().Cells ?? [];
        var at = Columns.ToDictionary(c => c, c => Array.FindIndex(header, h => h.Equals(c, StringComparison.OrdinalIgnoreCase)));
        // payerName is the only required column. Any other missing column reads as empty in every
        // row.
        if (at["payerName"] < 0) return new CustomFeeScheduleParseResult([], ["Missing column: payerName."]);
        var lines = new List<CustomFeeScheduleLine>();
        var errors = new List<string>();
        foreach (var (number, cells) in table.Skip(1))
        {
            // ElementAtOrDefault handles short rows, so a missing trailing cell reads as empty.
            string Get(string c) => at[c] >= 0 ? cells.ElementAtOrDefault(at[c]) ?? "" : "";
            decimal? Amount(string c) => ArSheet.TryNumber(Get(c), out var d) ? d : null;
            if (Get("payerName").Length == 0) errors.Add($"Row {number}: payerName is required");
            // && binds tighter than ||. So a non-empty amount that is not a number fails, and so
            // does a negative one. A blank amount stays null, and comparing null with 0 is false,
            // so a blank amount passes.
            if (Get("amountCharged").Length > 0 && Amount("amountCharged") is null || Get("amountAllowed").Length > 0 && Amount("amountAllowed") is null
                || Amount("amountCharged") < 0 || Amount("amountAllowed") < 0)
                errors.Add($"Row {number}: amounts must be numbers of 0 or more");
            // Service type codes split on pipes with blanks dropped, so " 1 | |30" gives ["1",
            // "30"]. An empty place of service or empty notes become null.
            lines.Add(new CustomFeeScheduleLine(Get("payerName"), Get("placeOfServiceId") is { Length: > 0 } pos ? pos : null,
                Get("serviceTypeCodes").Split('|', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).ToList(),
                Amount("amountCharged"), Amount("amountAllowed"), Get("notes") is { Length: > 0 } notes ? notes : null));
        }
        return new CustomFeeScheduleParseResult(lines, errors);
    }
}
