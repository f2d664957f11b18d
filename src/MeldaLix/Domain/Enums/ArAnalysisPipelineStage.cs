namespace MeldaLix.Domain.Enums;

/// <summary>The steps of an AR analysis run, in order.</summary>
public enum ArAnalysisPipelineStage
{
    Intake = 1,
    DataValidation = 2,
    ClaimIntegrity = 3,
    PayerValidation = 4,
    PlanValidation = 5,
    ProviderParticipation = 6,
    FacilityParticipation = 7,
    FeeScheduleSelection = 8,
    AnalysisInputs = 9,
    Completed = 10
}
