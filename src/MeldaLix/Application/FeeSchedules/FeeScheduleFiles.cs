using System.Globalization;
using ClosedXML.Excel;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Settings;
using MeldaLix.Application.InsuranceArAnalysis.Common;

namespace MeldaLix.Application.FeeSchedules;

/// <summary>Templates and uploads of the fee areas: XLSX (or CSV) sheets whose first row names the columns.</summary>
public static class FeeScheduleFiles
{
    public static FileDto Xlsx(string fileName, IEnumerable<string> headers)
    {
        using var workbook = new XLWorkbook();
        var sheet = workbook.AddWorksheet("Template");
        var c = 1;
        foreach (var header in headers)
            sheet.Cell(1, c++).Value = header;
        sheet.Row(1).Style.Font.Bold = true;
        sheet.Columns().AdjustToContents();
        using var stream = new MemoryStream();
        workbook.SaveAs(stream);
        return new FileDto(stream.ToArray(), FileDto.Xlsx, fileName);
    }

    /// <summary>The data rows of a .csv or .xlsx file, or null when the file cannot be read.</summary>
    public static List<ImportRow>? Read(Stream file, string fileName)
    {
        try
        {
            using var content = new MemoryStream();
            file.CopyTo(content);
            var table = ArSheet.ReadTable(content.ToArray(), fileName);
            var headers = table.FirstOrDefault().Cells ?? [];
            return table.Skip(1).Select(r => new ImportRow(r.Number, headers.Select((h, i) => (h, v: r.Cells.ElementAtOrDefault(i) ?? ""))
                .Where(c => c.h.Length > 0).DistinctBy(c => c.h, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(c => c.h, c => c.v, StringComparer.OrdinalIgnoreCase))).ToList();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return null;
        }
    }

    /// <summary>Reads the rows, or returns the one error that stops the import (unreadable, empty, missing columns).</summary>
    public static (List<ImportRow> Rows, string? Error) ReadChecked(Stream file, string fileName, IEnumerable<string> required)
    {
        var rows = Read(file, fileName);
        if (rows == null)
            return ([], $"'{fileName}' is not a readable .xlsx or .csv file.");
        if (rows.Count == 0)
            return (rows, "The file has no data rows.");
        var missing = required.Where(c => !rows[0].Cells.ContainsKey(c)).ToList();
        return (rows, missing.Count > 0 ? "Missing column(s): " + string.Join(", ", missing) : null);
    }

    /// <summary>Parses an optional number cell; adds an error naming the column when it is not a number.</summary>
    public static decimal? Number(ImportRow row, string column, List<string> errors)
    {
        var text = row.Get(column).Replace("$", "").Replace(",", "");
        if (text.Length == 0) return null;
        if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var value)) return value;
        errors.Add($"{column} must be a number");
        return null;
    }
}
