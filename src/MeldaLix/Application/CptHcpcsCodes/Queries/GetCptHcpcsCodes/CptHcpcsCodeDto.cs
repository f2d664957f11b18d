/*
 * The readable form of a CPT/HCPCS code: the same values as CptHcpcsCodeFields, as settable
 * properties on a class deriving from CodeSetDto.
 */
using MeldaLix.Application.CodeSets;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.CptHcpcsCodes.Queries.GetCptHcpcsCodes;

public class CptHcpcsCodeDto : CodeSetDto
{
    public string Code { get; set; } = string.Empty;
    public CptHcpcsCodeType CodeType { get; set; }
    public string ShortDescription { get; set; } = string.Empty;
    public string? LongDescription { get; set; }
    public bool IsAddOn { get; set; }
    public DateOnly? EffectiveStartDate { get; set; }
    public DateOnly? EffectiveEndDate { get; set; }
}
