/*
 * Builds the intake template afresh on each call from ArSheet.Columns, so the template follows
 * that column list; it takes no session or organization.
 */
using MediatR;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.InsuranceArAnalysis.Common;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArIntakeTemplate;

public record GetArIntakeTemplateQuery : IRequest<FileDto>;

/// <summary>An empty intake workbook with the header row the upload reads.</summary>
public class GetArIntakeTemplateQueryHandler : IRequestHandler<GetArIntakeTemplateQuery, FileDto>
{
    public Task<FileDto> Handle(GetArIntakeTemplateQuery request, CancellationToken ct) =>
        Task.FromResult(new FileDto(ArSheet.Write("Claims", ArSheet.Columns, []), ArSheet.XlsxType, "ArIntakeTemplate.xlsx"));
}
