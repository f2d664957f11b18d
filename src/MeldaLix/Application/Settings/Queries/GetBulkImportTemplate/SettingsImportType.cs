namespace MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;

/// <summary>The kinds of settings data that the shared template and import endpoints serve.</summary>
public enum SettingsImportType
{
    Payers,
    Plans,
    Entities,
    LocationImport,
    Providers,
    Facilities,
    CptHcpcsCodes,
    IcdCodes,
    NdcCodes,
    Modifiers,
    AddOnCodes,
    BundlingReductionRules,
    ProcedureGroupingRules,
    ApplicabilityRules,
    GroupProviderPlanParticipation,
    RenderingProviderPlanParticipation,
    FeeSchedules
}

/// <summary>Outcome of an import: all rows are saved or none, with one message per faulty row.</summary>
public class BulkImportResult
{
    public bool Success { get; set; }
    public List<string> Errors { get; set; } = new();
    public int RowsImported { get; set; }
}
