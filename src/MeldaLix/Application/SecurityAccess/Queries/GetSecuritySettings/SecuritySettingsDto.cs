/*
 * Holds the organization-wide MFA and session settings returned by GetSecuritySettingsQuery.
 */
namespace MeldaLix.Application.SecurityAccess.Queries.GetSecuritySettings;

public record SecuritySettingsDto(bool MfaRequiredForAllUsers, string MfaFrequency, int InactivityTimeoutMinutes, bool DailySessionResetEnabled);
