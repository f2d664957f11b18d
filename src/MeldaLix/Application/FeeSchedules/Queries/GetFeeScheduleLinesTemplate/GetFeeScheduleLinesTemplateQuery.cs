/*
 * Builds an empty spreadsheet template with the column headers of a fee schedule line import,
 * either the standard layout or the percentile layout.
 */
using MediatR;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleLinesTemplate;

public record GetFeeScheduleLinesTemplateQuery(FeeScheduleLinesTemplateType TemplateType) : IRequest<FileDto>;

public class GetFeeScheduleLinesTemplateQueryHandler : IRequestHandler<GetFeeScheduleLinesTemplateQuery, FileDto>
{
    /// <summary>
    /// Header order of the standard template; the percentile template reuses its first four
    /// entries.
    /// </summary>
    public static readonly string[] Standard = ["CPT/HCPCS", "Modifier", "Zip", "Fee Amount", "RV", "PCTC Indicator"];
    public static readonly string[] Percentiles = ["50th", "60th", "70th", "75th", "80th", "85th", "90th", "95th"];

    /// <summary>
    /// The Percentile type gets CPT/HCPCS, Modifier, Zip and Fee Amount followed by the eight
    /// percentile columns, without RV or PCTC Indicator; any other type gets the standard headers.
    /// </summary>
    public Task<FileDto> Handle(GetFeeScheduleLinesTemplateQuery request, CancellationToken ct) => Task.FromResult(
        request.TemplateType == FeeScheduleLinesTemplateType.Percentile
            ? FeeScheduleFiles.Xlsx("FeeScheduleLines_Percentile_Template.xlsx", Standard.Take(4).Concat(Percentiles))
            : FeeScheduleFiles.Xlsx("FeeScheduleLines_Standard_Template.xlsx", Standard));
}
