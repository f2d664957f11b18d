using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;

namespace MeldaLix.Application.Settings;

/// <summary>
/// One kind of import. Each area implements it for its SettingsImportType; the shared template
/// query writes <see cref="Columns"/> as the header row, and the shared import command reads the
/// file's rows by those headers and hands them here.
/// </summary>
public interface ISettingsImporter
{
    SettingsImportType Type { get; }

    IReadOnlyList<string> Columns { get; }

    /// <summary>Checks every row (row numbers as in the sheet) and saves them only when none is at fault.</summary>
    Task<BulkImportResult> ImportAsync(Guid organizationId, IReadOnlyList<ImportRow> rows, CancellationToken cancellationToken);
}

/// <summary>A data row of an import sheet: its number in the sheet and its cells by column header.</summary>
public record ImportRow(int RowNumber, IReadOnlyDictionary<string, string> Cells)
{
    public string Get(string column) => Cells.TryGetValue(column, out var value) ? value : string.Empty;
}
