namespace MeldaLix.Domain.Enums;

/// <summary>Where an AR analysis session's claims come from: the intake template or practice-management reports.</summary>
public enum ArSourceType
{
    IntakeTemplate = 1,
    PmReports = 2
}
