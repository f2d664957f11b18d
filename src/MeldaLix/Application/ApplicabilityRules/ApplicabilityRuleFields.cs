using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Application.ApplicabilityRules.Commands.CreateApplicabilityRule;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.ApplicabilityRules;

/// <summary>What a client sets on an applicability rule (create, update and the import sheet's columns).</summary>
public abstract record ApplicabilityRuleFields : CodeSetFields
{
    public string DisplayName { get; init; } = string.Empty;
    public ApplicabilityPayerCategory PayerCategory { get; init; }
    public string? ResponsiblePayerEntityType { get; init; }
    public PlanCategory? ResponsiblePlanType { get; init; }
    public ApplicabilityFeeScheduleApplied FeeScheduleApplied { get; init; }
}

/// <summary>The applicability rule import sheet (SettingsImportType.ApplicabilityRules).</summary>
public class ApplicabilityRulesImporter(IApplicationDbContext db) : CodeSetImporter<ApplicabilityRule, CreateApplicabilityRuleCommand>(db, SettingsImportType.ApplicabilityRules);
