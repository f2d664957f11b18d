/*
 * Holds the NDC code values plus a date-order rule. NdcCodesImporter binds the NdcCodes import
 * type to NdcCode rows, built through CreateNdcCodeCommand.
 */
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Application.NdcCodes.Commands.CreateNdcCode;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.NdcCodes;

/// <summary>What a client sets on an NDC code (create, update and the import sheet's columns).</summary>
public abstract record NdcCodeFields : CodeSetFields
{
    public string NdcCodeValue { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public string? PackageSize { get; init; }
    public string? UnitOfMeasure { get; init; }
    public DateOnly? EffectiveStartDate { get; init; }
    public DateOnly? EffectiveEndDate { get; init; }

    public override IEnumerable<(string Field, string Message)> Rules()
    {
        // The lifted comparison is false when either date is null, so a missing date never fails
        // this rule. An end date one day before the start gives one error, and equal dates pass.
        if (EffectiveEndDate < EffectiveStartDate)
            yield return (nameof(EffectiveEndDate), "Effective End Date must be on or after the Effective Start Date.");
    }
}

/// <summary>The NDC code import sheet (SettingsImportType.NdcCodes).</summary>
public class NdcCodesImporter(IApplicationDbContext db) : CodeSetImporter<NdcCode, CreateNdcCodeCommand>(db, SettingsImportType.NdcCodes);
