using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Application.IcdCodes.Commands.CreateIcdCode;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.IcdCodes;

/// <summary>What a client sets on an ICD code (create, update and the import sheet's columns).</summary>
public abstract record IcdCodeFields : CodeSetFields
{
    public string Code { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public string Version { get; init; } = string.Empty;
    public bool IsBillable { get; init; }
}

/// <summary>The ICD code import sheet (SettingsImportType.IcdCodes).</summary>
public class IcdCodesImporter(IApplicationDbContext db) : CodeSetImporter<IcdCode, CreateIcdCodeCommand>(db, SettingsImportType.IcdCodes);
