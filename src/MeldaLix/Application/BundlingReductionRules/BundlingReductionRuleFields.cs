/*
 * Holds the fields and rule-specific checks for bundling/reduction rule commands, plus the
 * importer that reads them from a sheet. Rules adds to the shared required-text, enum and
 * unique-key checks. Its (field, message) pairs become ValidationException entries on create or
 * update, and row messages on import.
 */
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Application.BundlingReductionRules.Commands.CreateBundlingReductionRule;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.BundlingReductionRules;

/// <summary>What a client sets on a bundling/reduction rule (create, update and the import sheet's columns).</summary>
public abstract record BundlingReductionRuleFields : CodeSetFields
{
    public string PrimaryCptCode { get; init; } = string.Empty;
    public string SecondaryCptCode { get; init; } = string.Empty;
    public BundlingReductionRuleType RuleType { get; init; }
    public decimal? ReductionPercent { get; init; }
    public string? Description { get; init; }

    public override IEnumerable<(string Field, string Message)> Rules()
    {
        // The compare is trimmed and case-insensitive, and it is skipped when the primary is
        // blank; 'abc' and ' ABC ' clash.
        if (PrimaryCptCode.Trim().Length > 0 && string.Equals(PrimaryCptCode.Trim(), SecondaryCptCode.Trim(), StringComparison.OrdinalIgnoreCase))
            yield return (nameof(SecondaryCptCode), "Secondary CPT Code must differ from the Primary CPT Code.");
        // The percent must lie in (0, 100]: 100 passes, while 0 or null fails.
        if (RuleType == BundlingReductionRuleType.Reduction && ReductionPercent is null or <= 0 or > 100)
            yield return (nameof(ReductionPercent), "A reduction rule needs a Reduction Percent above 0 and at most 100.");
        // A bundling rule needs the percent left empty; other rule types are not checked here.
        if (RuleType == BundlingReductionRuleType.Bundling && ReductionPercent is not null)
            yield return (nameof(ReductionPercent), "A bundling rule has no Reduction Percent.");
    }
}

/// <summary>The bundling/reduction rule import sheet (SettingsImportType.BundlingReductionRules).</summary>
public class BundlingReductionRulesImporter(IApplicationDbContext db) : CodeSetImporter<BundlingReductionRule, CreateBundlingReductionRuleCommand>(db, SettingsImportType.BundlingReductionRules);
