/*
 * Holds the claim line model that the AR stages share, plus its spreadsheet input and output.
 * ReadTable turns XLSX bytes (first worksheet) or CSV bytes into numbered rows of trimmed text.
 * ReadClaims maps the header onto the intake Columns and builds ArClaimRow values from the rows.
 * Validate gives the structural faults used by both the DataValidation stage and corrections
 * uploads. Write and WriteRows produce XLSX bytes for the files of rows at fault. Cells stay text
 * and are parsed only when needed.
 */
using System.Globalization;
using System.Text;
using ClosedXML.Excel;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Common;

/// <summary>A claim line of an AR analysis: its cells by intake column and the issues the stages found.</summary>
public class ArClaimRow
{
    /// <summary>
    /// This is the sheet row number as read, with the header counting as row 1, or the RowNumber
    /// cell when present. Corrections are matched to session rows by it.
    /// </summary>
    public int RowNumber { get; set; }
    public Dictionary<string, string> Values { get; set; } = new();
    public List<ArRowIssue> Issues { get; set; } = new();
    public decimal? ExpectedAmount { get; set; }
    public decimal? RecoverableAmount { get; set; }
    /// <summary>The organization's payer that PayerName (or its alias) names, set with the figures.</summary>
    public string? Payer { get; set; }

    /// <summary>
    /// Absent columns read as empty, so checks test Length rather than null.
    /// </summary>
    public string Get(string column) => Values.TryGetValue(column, out var v) ? v : string.Empty;

    /// <summary>
    /// Blank or unparsable cells count as 0, so a blank AdjustmentAmount adds nothing to the claim
    /// integrity sum.
    /// </summary>
    public decimal Amount(string column) => ArSheet.TryNumber(Get(column), out var d) ? d : 0;

    public bool HasIssue(ArAnalysisPipelineStage stage) => Issues.Any(i => i.Stage == stage);
}

public record ArRowIssue(ArAnalysisPipelineStage Stage, string Message);

/// <summary>Reads and writes the intake sheet (XLSX or CSV) and the files of rows at fault.</summary>
public static class ArSheet
{
    public const string XlsxType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
    public const string RowNumberColumn = "RowNumber";

    public static readonly string[] Columns =
        ["ClaimId", "PatientName", "DateOfService", "PayerName", "PlanName", "ProviderNpi", "FacilityName", "CptCode", "Units", "BilledAmount", "PaidAmount", "AdjustmentAmount"];

    /// <summary>
    /// These cells must be non-empty, and they are also the only columns ReadClaims reports as
    /// missing.
    /// </summary>
    private static readonly string[] Required = ["ClaimId", "DateOfService", "PayerName", "CptCode", "BilledAmount", "PaidAmount"];
    private static readonly string[] Numbers = ["Units", "BilledAmount", "PaidAmount", "AdjustmentAmount"];

    /// <summary>
    /// Dollar signs and commas are removed before the invariant parse, so "$1,234.50" gives
    /// 1234.50. A leading minus still parses, and Validate rejects it.
    /// </summary>
    public static bool TryNumber(string text, out decimal value) =>
        decimal.TryParse(text.Replace("$", "").Replace(",", "").Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out value);

    /// <summary>The sheet's non-empty rows as (sheet row number, cells); the first is the header row.</summary>
    public static List<(int Number, string[] Cells)> ReadTable(byte[] content, string fileName)
    {
        var table = new List<(int, string[])>();
        if (fileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
        {
            // The UTF-8 byte order mark is dropped so the first header cell matches. Splitting on
            // '\n' and trimming '\r' handles both line-ending styles.
            var lines = Encoding.UTF8.GetString(content).TrimStart('\uFEFF').Split('\n');
            for (var i = 0; i < lines.Length; i++)
                if (lines[i].Trim().Length > 0) table.Add((i + 1, SplitCsv(lines[i].TrimEnd('\r'))));
            return table;
        }

        using var workbook = new XLWorkbook(new MemoryStream(content));
        var sheet = workbook.Worksheets.First();
        // Every row is read to the last used column, which gives short rows trailing empty cells.
        // The width is 0 when no column is used.
        var lastColumn = sheet.LastColumnUsed()?.ColumnNumber() ?? 0;
        foreach (var row in sheet.RowsUsed())
        {
            // GetFormattedString yields the text as displayed, so numbers and dates reach
            // TryNumber and DateTime.TryParse in their display format.
            var cells = Enumerable.Range(1, lastColumn).Select(c => row.Cell(c).GetFormattedString().Trim()).ToArray();
            // Rows that are blank after trimming are dropped, as in the CSV branch.
            if (cells.Any(c => c.Length > 0)) table.Add((row.RowNumber(), cells));
        }
        return table;
    }

    private static string[] SplitCsv(string line)
    {
        var cells = new List<string>();
        var cell = new StringBuilder();
        var quoted = false;
        for (var i = 0; i < line.Length; i++)
        {
            var ch = line[i];
            // Inside quotes a doubled quote becomes one quote, any other quote toggles quoting,
            // and commas split only outside quotes. For example, a,"b,""c""",d gives a, then
            // b,"c", then d.
            if (ch == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"') { cell.Append('"'); i++; }
            else if (ch == '"') quoted = !quoted;
            else if (ch == ',' && !quoted) { cells.Add(cell.ToString().Trim()); cell.Clear(); }
            else cell.Append(ch);
        }
        // The last cell is added after the loop, so a trailing comma yields a trailing empty cell.
        cells.Add(cell.ToString().Trim());
        return cells.ToArray();
    }

    /// <summary>
    /// "Payer Name", "payer_name" and "PAYERNAME" all normalize to the same key as PayerName.
    /// </summary>
    private static string Norm(string header) => new string(header.Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();

    /// <summary>The claim rows by intake column (a RowNumber column, where present, names the row); throws on an unreadable file.</summary>
    public static (List<ArClaimRow> Rows, List<string> MissingColumns) ReadClaims(byte[] content, string fileName)
    {
        var table = ReadTable(content, fileName);
        // With no non-empty rows, every required column is reported as missing.
        if (table.Count == 0) return ([], Required.ToList());
        var header = table[0].Cells.Select(Norm).ToArray();
        // Each column maps to its header index, or -1 when absent. A repeated header resolves to
        // its first occurrence.
        var index = Columns.Append(RowNumberColumn).ToDictionary(c => c, c => Array.IndexOf(header, Norm(c)));
        var rows = table.Skip(1).Select(t =>
        {
            var row = new ArClaimRow { RowNumber = t.Number };
            // Absent columns and cells beyond a short CSV line stay out of Values.
            foreach (var (column, i) in index.Where(x => x.Value >= 0 && x.Value < t.Cells.Length))
            {
                // A RowNumber cell that is not an integer gives row number 0.
                if (column == RowNumberColumn) row.RowNumber = int.TryParse(t.Cells[i], out var n) ? n : 0;
                else row.Values[column] = t.Cells[i];
            }
            return row;
        }).ToList();
        // Optional intake columns may be missing without being reported.
        return (rows, Required.Where(c => index[c] < 0).ToList());
    }

    /// <summary>The structural faults of a row: required cells, numbers and the service date.</summary>
    public static List<string> Validate(ArClaimRow row)
    {
        // Messages omit the row, and callers add it as a prefix or an issue.
        var errors = Required.Where(c => row.Get(c).Length == 0).Select(c => $"{c} is required.").ToList();
        // A non-empty number cell must parse and be 0 or more. "-5" or "abc" in Units fails, while
        // an empty Units passes.
        errors.AddRange(Numbers.Where(c => row.Get(c).Length > 0 && (!TryNumber(row.Get(c), out var d) || d < 0)).Select(c => $"{c} must be a number of 0 or more."));
        // Only a non-empty date is parsed here, since an empty one is already reported as
        // required.
        if (row.Get("DateOfService").Length > 0 && !DateTime.TryParse(row.Get("DateOfService"), CultureInfo.InvariantCulture, out _))
            errors.Add("DateOfService is not a date.");
        return errors;
    }

    /// <summary>
    /// Headers become row 1 and each value row follows below. A null becomes a blank cell, decimals
    /// and ints stay numeric, and anything else is written as its ToString text.
    /// </summary>
    public static byte[] Write(string sheetName, IEnumerable<string> headers, IEnumerable<IEnumerable<object?>> rows)
    {
        using var workbook = new XLWorkbook();
        var sheet = workbook.AddWorksheet(sheetName);
        var r = 1;
        foreach (var cells in rows.Prepend(headers))
        {
            var c = 1;
            foreach (var value in cells)
                sheet.Cell(r, c++).Value = value switch { null => Blank.Value, decimal d => d, int i => i, _ => value.ToString() };
            r++;
        }
        using var stream = new MemoryStream();
        workbook.SaveAs(stream);
        return stream.ToArray();
    }

    /// <summary>Rows with their RowNumber, intake cells and the issues of a stage (all issues when none is given).</summary>
    public static byte[] WriteRows(IEnumerable<ArClaimRow> rows, ArAnalysisPipelineStage? stage) =>
        Write("Rows", Columns.Prepend(RowNumberColumn).Append("Issue"), rows.Select(r => Columns.Select(c => (object?)r.Get(c))
            .Prepend(r.RowNumber).Append(string.Join(" ", r.Issues.Where(i => stage is null || i.Stage == stage).Select(i => i.Message)))));
}
