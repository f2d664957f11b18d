/*
 * Imports a settings spreadsheet. It picks the registered ISettingsImporter whose Type matches the
 * request and reads the workbook's first sheet into header-keyed rows. It checks that those rows
 * hold every column the importer needs, then hands them to that importer. An unreadable file, a
 * sheet with no data rows or missing columns each return a BulkImportResult error before the
 * importer runs. An unknown import type throws NotFoundException.
 */
using ClosedXML.Excel;
using MediatR;
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;

namespace MeldaLix.Application.Settings.Commands.BulkImport;

public record BulkImportSettingsCommand(SettingsImportType ImportType, Guid OrganizationId, Stream File, string FileName)
    : IRequest<BulkImportResult>;

public class BulkImportSettingsCommandHandler : IRequestHandler<BulkImportSettingsCommand, BulkImportResult>
{
    private readonly IEnumerable<ISettingsImporter> _importers;

    public BulkImportSettingsCommandHandler(IEnumerable<ISettingsImporter> importers)
    {
        _importers = importers;
    }

    public async Task<BulkImportResult> Handle(BulkImportSettingsCommand request, CancellationToken cancellationToken)
    {
        var importer = _importers.FirstOrDefault(i => i.Type == request.ImportType)
            ?? throw new NotFoundException(nameof(SettingsImportType), request.ImportType.ToString());

        List<ImportRow> rows;
        try
        {
            rows = ReadRows(request.File);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return new BulkImportResult { Errors = { $"'{request.FileName}' is not a readable .xlsx workbook." } };
        }

        if (rows.Count == 0)
            return new BulkImportResult { Errors = { "The file has no data rows." } };

        // Checking only the first row is enough, because every row gets a key for each non-blank
        // header. Keys ignore case, so a header NAME satisfies a required column Name.
        var missing = importer.Columns.Where(c => !rows[0].Cells.ContainsKey(c)).ToList();
        if (missing.Count > 0)
            return new BulkImportResult { Errors = { "Missing column(s): " + string.Join(", ", missing) } };

        return await importer.ImportAsync(request.OrganizationId, rows, cancellationToken);
    }

    /// <summary>Reads the first sheet: row 1 holds the headers, each later non-empty row is data.</summary>
    private static List<ImportRow> ReadRows(Stream file)
    {
        using var workbook = new XLWorkbook(file);
        var sheet = workbook.Worksheets.First();
        // An empty sheet gives 0 for both, so no headers and no rows are read.
        var lastColumn = sheet.LastColumnUsed()?.ColumnNumber() ?? 0;
        var lastRow = sheet.LastRowUsed()?.RowNumber() ?? 0;
        var headers = Enumerable.Range(1, lastColumn)
            .Select(c => sheet.Cell(1, c).GetFormattedString().Trim())
            .ToList();

        var rows = new List<ImportRow>();
        for (var r = 2; r <= lastRow; r++)
        {
            var cells = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var c = 1; c <= lastColumn; c++)
            {
                // Columns with a blank header are skipped. When two headers repeat, the later
                // column's value overwrites the earlier one's.
                if (headers[c - 1].Length > 0)
                    cells[headers[c - 1]] = sheet.Cell(r, c).GetFormattedString().Trim();
            }
            // Rows whose cells are all blank are dropped. ImportRow keeps the sheet row number r
            // rather than a position in the list.
            if (cells.Values.Any(v => v.Length > 0))
                rows.Add(new ImportRow(r, cells));
        }
        return rows;
    }
}
