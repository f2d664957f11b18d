/*
 * Holds the add-on code fields shared by its create and update commands and adds one date rule.
 * The importer binds the add-on code entity and its create command to the generic code-set
 * importer for the add-on code sheet type.
 */
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Application.AddOnCodes.Commands.CreateAddOnCode;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.AddOnCodes;

/// <summary>What a client sets on an add-on code (create, update and the import sheet's columns).</summary>
public abstract record AddOnCodeFields : CodeSetFields
{
    public string Code { get; init; } = string.Empty;
    public CptHcpcsCodeType CodeType { get; init; }
    public string ShortDescription { get; init; } = string.Empty;
    public string? LongDescription { get; init; }
    public DateOnly? EffectiveStartDate { get; init; }
    public DateOnly? EffectiveEndDate { get; init; }

    public override IEnumerable<(string Field, string Message)> Rules()
    {
        // Lifted comparison on nullable dates: when either date is missing the test is false, so
        // the rule fires only when both are set and the end falls before the start.
        if (EffectiveEndDate < EffectiveStartDate)
            yield return (nameof(EffectiveEndDate), "Effective End Date must be on or after the Effective Start Date.");
    }
}

/// <summary>The add-on code import sheet (SettingsImportType.AddOnCodes).</summary>
public class AddOnCodesImporter(IApplicationDbContext db) : CodeSetImporter<AddOnCode, CreateAddOnCodeCommand>(db, SettingsImportType.AddOnCodes);
