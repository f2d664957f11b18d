using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Application.ProcedureGroupingRules.Commands.CreateProcedureGroupingRule;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.ProcedureGroupingRules;

/// <summary>What a client sets on a procedure grouping rule (create, update and the import sheet's columns).</summary>
public abstract record ProcedureGroupingRuleFields : CodeSetFields
{
    public string GroupCode { get; init; } = string.Empty;
    public string GroupName { get; init; } = string.Empty;
    public string CptHcpcsCode { get; init; } = string.Empty;
    public string? Description { get; init; }
}

/// <summary>The procedure grouping rule import sheet (SettingsImportType.ProcedureGroupingRules).</summary>
public class ProcedureGroupingRulesImporter(IApplicationDbContext db) : CodeSetImporter<ProcedureGroupingRule, CreateProcedureGroupingRuleCommand>(db, SettingsImportType.ProcedureGroupingRules);
