using System.Globalization;
using System.Text;
using ClosedXML.Excel;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Settings;
using MeldaLix.Application.Settings.Commands.BulkImport;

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
            return fileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase) ? ReadCsv(file) : BulkImportSettingsCommandHandler.ReadRows(file);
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

    private static List<ImportRow> ReadCsv(Stream file)
    {
        using var reader = new StreamReader(file, Encoding.UTF8);
        var lines = reader.ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r')).ToList();
        var headers = SplitCsv(lines.FirstOrDefault() ?? string.Empty);
        var rows = new List<ImportRow>();
        for (var i = 1; i < lines.Count; i++)
        {
            var values = SplitCsv(lines[i]);
            var cells = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var c = 0; c < headers.Count; c++)
                if (headers[c].Length > 0) cells[headers[c]] = c < values.Count ? values[c] : string.Empty;
            if (cells.Values.Any(v => v.Length > 0))
                rows.Add(new ImportRow(i + 1, cells));
        }
        return rows;
    }

    private static List<string> SplitCsv(string line)
    {
        var values = new List<string>();
        var current = new StringBuilder();
        var quoted = false;
        for (var i = 0; i < line.Length; i++)
        {
            var ch = line[i];
            if (quoted && ch == '"' && i + 1 < line.Length && line[i + 1] == '"') { current.Append('"'); i++; }
            else if (ch == '"') quoted = !quoted;
            else if (ch == ',' && !quoted) { values.Add(current.ToString().Trim()); current.Clear(); }
            else current.Append(ch);
        }
        values.Add(current.ToString().Trim());
        return values;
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
