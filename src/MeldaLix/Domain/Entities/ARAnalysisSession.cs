using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// One insurance AR analysis of an organization: its claim rows (with the issues each stage found) are kept
/// as JSON in RowsJson, the custom fee schedule's rates in CustomRatesJson.
/// </summary>
public class ARAnalysisSession
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid OrganizationId { get; set; }
    public string PracticeName { get; set; } = string.Empty;
    public ArSourceType SourceType { get; set; }
    public ArAnalysisSessionStatus Status { get; set; } = ArAnalysisSessionStatus.Draft;
    public ArAnalysisPipelineStage Stage { get; set; } = ArAnalysisPipelineStage.Intake;
    public bool AwaitingAction { get; set; }
    public string? StatusMessage { get; set; }
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public string? CreatedBy { get; set; }
    public DateTimeOffset? ProcessedAt { get; set; }
    public string? ProcessedBy { get; set; }
    public string? IntakeFileName { get; set; }
    public FeeScheduleApplicationMode? FsMode { get; set; }
    public CommercialInStrategy? CommercialInStrategy { get; set; }
    public CustomFeeScheduleScope? CustomFeeScheduleScope { get; set; }
    public decimal? CommercialMedicareMultiplierPct { get; set; }
    public string RowsJson { get; set; } = "[]";
    public string? CustomRatesJson { get; set; }
    public List<ARAnalysisSessionEvent> Events { get; set; } = new();
}
