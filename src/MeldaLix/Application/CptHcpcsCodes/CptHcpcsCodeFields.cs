/*
 * Declares the settable CPT/HCPCS values shared by create, update and import, with one cross-field
 * rule. It also binds the code import sheet to the create command and the CptHcpcsCode entity.
 */
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Application.CptHcpcsCodes.Commands.CreateCptHcpcsCode;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.CptHcpcsCodes;

/// <summary>What a client sets on a CPT/HCPCS code (create, update and the import sheet's columns).</summary>
public abstract record CptHcpcsCodeFields : CodeSetFields
{
    /// <summary>
    /// Code and ShortDescription default to empty strings rather than null.
    /// </summary>
    public string Code { get; init; } = string.Empty;
    public CptHcpcsCodeType CodeType { get; init; }
    public string ShortDescription { get; init; } = string.Empty;
    public string? LongDescription { get; init; }
    public bool IsAddOn { get; init; }
    public DateOnly? EffectiveStartDate { get; init; }
    public DateOnly? EffectiveEndDate { get; init; }

    /// <summary>
    /// Yields one field and message pair per broken rule; this type checks only the order of the
    /// two dates.
    /// </summary>
    public override IEnumerable<(string Field, string Message)> Rules()
    {
        // With either date null, the lifted comparison is false and no error is raised. An end
        // date one day before the start yields one error on EffectiveEndDate.
        if (EffectiveEndDate < EffectiveStartDate)
            yield return (nameof(EffectiveEndDate), "Effective End Date must be on or after the Effective Start Date.");
    }
}

/// <summary>The CPT/HCPCS code import sheet (SettingsImportType.CptHcpcsCodes).</summary>
public class CptHcpcsCodesImporter(IApplicationDbContext db) : CodeSetImporter<CptHcpcsCode, CreateCptHcpcsCodeCommand>(db, SettingsImportType.CptHcpcsCodes);
