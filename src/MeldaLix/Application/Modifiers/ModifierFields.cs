using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Application.Modifiers.Commands.CreateModifier;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Modifiers;

/// <summary>What a client sets on a modifier (create, update and the import sheet's columns).</summary>
public abstract record ModifierFields : CodeSetFields
{
    public string ModifierCode { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public ModifierType ModifierType { get; init; }
}

/// <summary>The modifier import sheet (SettingsImportType.Modifiers).</summary>
public class ModifiersImporter(IApplicationDbContext db) : CodeSetImporter<Modifier, CreateModifierCommand>(db, SettingsImportType.Modifiers);
