/*
 * Immutable positional records that carry admin request data; optional parameters take their
 * declared defaults when omitted.
 */
namespace MeldaLix.Api.Controllers;

// ── DTOs ──────────────────────────────────────────────────────────────────

public record UpdateRoleRequest(string Name, string? Description = null);

/// <summary>
/// Timeout defaults to 30 minutes; MfaFrequency is a free-form string with no checking here.
/// </summary>
public record UpdateSecuritySettingsRequest(
    bool    MfaRequiredForAllUsers,
    string? MfaFrequency           = null,
    int     InactivityTimeoutMinutes = 30,
    bool    DailySessionResetEnabled = false);

public record MfaActionRequest(string? Reason = null);
