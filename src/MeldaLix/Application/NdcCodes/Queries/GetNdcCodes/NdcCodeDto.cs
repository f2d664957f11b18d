/*
 * The NDC code response shape for both the list and the by-id queries, mirroring the NdcCodeFields
 * values on top of CodeSetDto.
 */
using MeldaLix.Application.CodeSets;

namespace MeldaLix.Application.NdcCodes.Queries.GetNdcCodes;

public class NdcCodeDto : CodeSetDto
{
    public string NdcCodeValue { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string? PackageSize { get; set; }
    public string? UnitOfMeasure { get; set; }
    public DateOnly? EffectiveStartDate { get; set; }
    public DateOnly? EffectiveEndDate { get; set; }
}
