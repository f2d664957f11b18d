/*
 * Holds an organization's rule for a pair of CPT codes, with a rule type, an optional reduction
 * percent and a description. The unique index allows one rule per ordered primary/secondary pair.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Domain.Entities;

[Index(nameof(OrganizationId), nameof(PrimaryCptCode), nameof(SecondaryCptCode), IsUnique = true)]
public class BundlingReductionRule : CodeSetEntity
{
    public string PrimaryCptCode { get; set; } = string.Empty;
    public string SecondaryCptCode { get; set; } = string.Empty;
    public BundlingReductionRuleType RuleType { get; set; }
    public decimal? ReductionPercent { get; set; }
    public string? Description { get; set; }
}
