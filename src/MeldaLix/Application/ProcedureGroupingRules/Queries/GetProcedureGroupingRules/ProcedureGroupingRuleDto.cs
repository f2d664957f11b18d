/*
 * Shapes one grouping rule for output, extending CodeSetDto: a group code and name tied to one
 * CptHcpcsCode, with an optional description.
 */
using MeldaLix.Application.CodeSets;

namespace MeldaLix.Application.ProcedureGroupingRules.Queries.GetProcedureGroupingRules;

public class ProcedureGroupingRuleDto : CodeSetDto
{
    public string GroupCode { get; set; } = string.Empty;
    public string GroupName { get; set; } = string.Empty;
    public string CptHcpcsCode { get; set; } = string.Empty;
    public string? Description { get; set; }
}
