/*
 * Holds an organization's applicability rule: a payer category, an optional responsible payer
 * entity type and plan type, and the fee schedule applied. The index keeps display names unique
 * per organization.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Domain.Entities;

[Index(nameof(OrganizationId), nameof(DisplayName), IsUnique = true)]
public class ApplicabilityRule : CodeSetEntity
{
    public string DisplayName { get; set; } = string.Empty;
    public ApplicabilityPayerCategory PayerCategory { get; set; }
    public string? ResponsiblePayerEntityType { get; set; }
    public PlanCategory? ResponsiblePlanType { get; set; }
    public ApplicabilityFeeScheduleApplied FeeScheduleApplied { get; set; }
}
