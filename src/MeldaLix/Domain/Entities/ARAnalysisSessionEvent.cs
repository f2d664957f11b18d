using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>A log line of an AR analysis session, with the file it stored or generated, if any.</summary>
public class ARAnalysisSessionEvent
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid ARAnalysisSessionId { get; set; }
    public DateTimeOffset OccurredAt { get; set; } = DateTimeOffset.UtcNow;
    public ArAnalysisPipelineStage Stage { get; set; }
    public string Message { get; set; } = string.Empty;
    public ArSessionFileKind FileKind { get; set; }
    public string? FileName { get; set; }
    public string? FileStoragePath { get; set; }
}
