/*
 * Response shape of an applicability rule: CodeSetDto's common fields plus the rule's own,
 * matching what a client sets on it.
 */
using MeldaLix.Application.CodeSets;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.ApplicabilityRules.Queries.GetApplicabilityRules;

public class ApplicabilityRuleDto : CodeSetDto
{
    public string DisplayName { get; set; } = string.Empty;
    public ApplicabilityPayerCategory PayerCategory { get; set; }
    public string? ResponsiblePayerEntityType { get; set; }
    public PlanCategory? ResponsiblePlanType { get; set; }
    public ApplicabilityFeeScheduleApplied FeeScheduleApplied { get; set; }
}
