using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.InsuranceArAnalysis.Common;

namespace MeldaLix.Infrastructure.Services;

/// <summary>Custom fee schedules as a sheet (XLSX or CSV) of CptCode and Rate columns.</summary>
public class CustomFeeScheduleParser : ICustomFeeScheduleParser
{
    private static readonly string[] Columns = ["CptCode", "Rate"];

    public Task<FileDto> GetTemplateAsync(CancellationToken cancellationToken) =>
        Task.FromResult(new FileDto(ArSheet.Write("FeeSchedule", Columns, []), ArSheet.XlsxType, "CustomFeeScheduleTemplate.xlsx"));

    public async Task<CustomFeeScheduleParseResult> ParseAsync(Stream file, string fileName, CancellationToken cancellationToken)
    {
        var rates = new Dictionary<string, decimal>();
        var errors = new List<string>();
        List<(int Number, string[] Cells)> table;
        try
        {
            table = ArSheet.ReadTable(await ArWorkspace.BytesAsync(file, cancellationToken), fileName);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return new CustomFeeScheduleParseResult(rates, [$"'{fileName}' is not a readable .xlsx or .csv file."]);
        }
        var header = table.FirstOrDefault().Cells ?? [];
        int code = Array.FindIndex(header, h => h.Equals("CptCode", StringComparison.OrdinalIgnoreCase)),
            rate = Array.FindIndex(header, h => h.Equals("Rate", StringComparison.OrdinalIgnoreCase));
        if (code < 0 || rate < 0) return new CustomFeeScheduleParseResult(rates, ["Missing column(s): CptCode, Rate."]);
        foreach (var (number, cells) in table.Skip(1))
        {
            var key = cells.ElementAtOrDefault(code)?.Trim().ToUpperInvariant() ?? "";
            if (key.Length == 0 || !ArSheet.TryNumber(cells.ElementAtOrDefault(rate) ?? "", out var value) || value < 0)
                errors.Add($"Row {number}: a code and a rate of 0 or more are required.");
            else rates[key] = value;
        }
        return new CustomFeeScheduleParseResult(rates, errors);
    }
}
