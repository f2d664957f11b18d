/*
 * Builds a downloadable Excel template for one settings import type. The handler looks through the
 * registered ISettingsImporter services for one whose Type matches the request. It writes that
 * importer's Columns into row 1 of a single worksheet named after the type, bolds that row and
 * widens the columns to fit. It returns the saved workbook bytes with a file name such as
 * Payers_Import_Template.xlsx, and a type with no importer raises NotFoundException.
 */
using ClosedXML.Excel;
using MediatR;
using MeldaLix.Application.Common.Exceptions;

namespace MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;

public record GetBulkImportTemplateQuery(SettingsImportType ImportType) : IRequest<BulkImportTemplateDto>;

public class BulkImportTemplateDto
{
    public byte[] Content { get; set; } = Array.Empty<byte>();
    public string ContentType { get; set; } = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
    public string FileName { get; set; } = string.Empty;
}

public class GetBulkImportTemplateQueryHandler : IRequestHandler<GetBulkImportTemplateQuery, BulkImportTemplateDto>
{
    private readonly IEnumerable<ISettingsImporter> _importers;

    public GetBulkImportTemplateQueryHandler(IEnumerable<ISettingsImporter> importers)
    {
        _importers = importers;
    }

    public Task<BulkImportTemplateDto> Handle(GetBulkImportTemplateQuery request, CancellationToken cancellationToken)
    {
        // If two importers share a Type, the first one in enumeration order is used.
        var importer = _importers.FirstOrDefault(i => i.Type == request.ImportType)
            ?? throw new NotFoundException(nameof(SettingsImportType), request.ImportType.ToString());

        using var workbook = new XLWorkbook();
        var name = request.ImportType.ToString();
        // RenderingProviderPlanParticipation has 34 characters, so its sheet is named with only
        // its first 31.
        var sheet = workbook.AddWorksheet(name[..Math.Min(name.Length, 31)]); // Excel allows 31 characters
        // ClosedXML cells are 1-based, so header i goes to row 1, column i + 1.
        for (var i = 0; i < importer.Columns.Count; i++)
            sheet.Cell(1, i + 1).Value = importer.Columns[i];
        sheet.Row(1).Style.Font.Bold = true;
        sheet.Columns().AdjustToContents();

        using var stream = new MemoryStream();
        workbook.SaveAs(stream);
        return Task.FromResult(new BulkImportTemplateDto
        {
            Content = stream.ToArray(),
            FileName = $"{request.ImportType}_Import_Template.xlsx"
        });
    }
}
