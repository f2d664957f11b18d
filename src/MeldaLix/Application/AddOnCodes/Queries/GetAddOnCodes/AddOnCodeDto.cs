/*
 * Response shape of an add-on code: the common code-set fields from CodeSetDto plus the same
 * fields a client sets on the code.
 */
using MeldaLix.Application.CodeSets;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.AddOnCodes.Queries.GetAddOnCodes;

public class AddOnCodeDto : CodeSetDto
{
    public string Code { get; set; } = string.Empty;
    public CptHcpcsCodeType CodeType { get; set; }
    public string ShortDescription { get; set; } = string.Empty;
    public string? LongDescription { get; set; }
    public DateOnly? EffectiveStartDate { get; set; }
    public DateOnly? EffectiveEndDate { get; set; }
}
