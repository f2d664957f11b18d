namespace MeldaLix.Application.SecurityAccess.Queries.GetSecurityUsers;

/// <summary>MfaEnabled: MFA applies to the user at sign-in (enrolled, enforced by an admin or by the organization).</summary>
public record SecurityUserDto(Guid UserId, string Email, string FullName, string Status, string MfaMethod, bool MfaRequired,
    bool MfaEnabled, bool HasResetPasskey, DateTime? LastMfaVerifiedAt);
