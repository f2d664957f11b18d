/*
 * Read model of one ICD code, adding code, description, version and the billable flag to the
 * members of CodeSetDto.
 */
using MeldaLix.Application.CodeSets;

namespace MeldaLix.Application.IcdCodes.Queries.GetIcdCodes;

public class IcdCodeDto : CodeSetDto
{
    public string Code { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public bool IsBillable { get; set; }
}
