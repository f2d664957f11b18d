using MeldaLix.Admin.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>Sign-in, password and MFA state of a user.</summary>
public partial class User
{
    public bool IsVerified { get; set; }
    public string? VerificationToken { get; set; }
    public string? PasswordResetToken { get; set; }
    public DateTime? PasswordResetExpiresAt { get; set; }
    public string? RefreshTokenHash { get; set; }
    public DateTime? RefreshTokenExpiresAt { get; set; }

    /// <summary>MFA enforced for this user by an administrator.</summary>
    public bool MfaRequired { get; set; }
    public MfaMethod MfaMethod { get; set; }
    public string? AuthenticatorKey { get; set; }
    public string? MfaEmailCode { get; set; }
    public DateTime? MfaEmailCodeExpiresAt { get; set; }
    public string? ResetPasskeyHash { get; set; }
    public DateTime? ResetPasskeyExpiresAt { get; set; }
    public DateTime? LastMfaVerifiedAt { get; set; }
    /// <summary>Until when the password step of a sign-in waits for its MFA step.</summary>
    public DateTime? MfaPendingUntil { get; set; }
}
