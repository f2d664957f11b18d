namespace MeldaLix.Domain.Enums;

/// <summary>The kind of file an AR analysis session event holds; "Upload" kinds are the user's corrected files.</summary>
public enum ArSessionFileKind
{
    None = 0,
    Intake = 1,
    PmReport = 2,
    DataValidationErrors = 3,
    ClaimIntegrityConflicts = 4,
    ClaimIntegrityConflictsUpload = 5,
    PayerNotFound = 6,
    PayerNotFoundUpload = 7,
    PlanNotFound = 8,
    PlanNotFoundUpload = 9,
    ProviderParticipationNotFound = 10,
    ProviderParticipationUpload = 11,
    FacilityParticipationNotFound = 12,
    FacilityParticipationUpload = 13,
    CustomFeeSchedule = 14
}
