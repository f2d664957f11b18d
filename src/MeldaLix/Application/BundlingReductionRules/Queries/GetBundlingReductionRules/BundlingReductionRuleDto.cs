/*
 * Rule data returned to clients. Each property is filled from the entity property of the same
 * name; one without a match keeps its default.
 */
using MeldaLix.Application.CodeSets;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.BundlingReductionRules.Queries.GetBundlingReductionRules;

public class BundlingReductionRuleDto : CodeSetDto
{
    public string PrimaryCptCode { get; set; } = string.Empty;
    public string SecondaryCptCode { get; set; } = string.Empty;
    public BundlingReductionRuleType RuleType { get; set; }
    public decimal? ReductionPercent { get; set; }
    public string? Description { get; set; }
}
