/*
 * Declares the sign-in side of authentication as one service contract plus its request and
 * response records. Each call returns an Ardalis result. Tokens come back only from sign-in,
 * refresh and the two MFA verifications. A sign-in that needs MFA answers with MfaRequired set in
 * its TokenResponse. The caller then finishes it through VerifyMfaAsync, or through
 * VerifyMfaResetPasskeyAsync with a reset passkey.
 */
using Ardalis.Result;

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>Registration, sign-in, tokens, passwords and MFA at sign-in (AuthController).</summary>
public interface IAuthenticationService
{
    Task<Result> RegisterAsync(RegisterRequest request, CancellationToken cancellationToken);
    Task<Result> VerifyAccountAsync(AccountVerificationRequest request, CancellationToken cancellationToken);
    Task<Result> ResendAccountVerificationEmailAsync(ResendAccountVerificationEmailRequest request, CancellationToken cancellationToken);
    Task<Result<TokenResponse>> AuthenticateAsync(LoginRequest request, CancellationToken cancellationToken);
    Task<Result<TokenResponse>> RefreshTokenAsync(RefreshTokenRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Takes the user id directly rather than a request record, so the caller passes the signed-in
    /// identity itself.
    /// </summary>
    Task<Result> LogoutAsync(Guid userId, CancellationToken cancellationToken);
    Task<Result> SendResetPasswordEmailAsync(ForgotPasswordRequest request, CancellationToken cancellationToken);
    Task<Result> ResetPasswordAsync(ResetPasswordRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Both passwords are passed as plain arguments beside the user id, not as a request record.
    /// </summary>
    Task<Result> ChangePasswordAsync(Guid userId, string currentPassword, string newPassword, CancellationToken cancellationToken);
    /// <summary>
    /// The MFA calls take the user id as a string, while LogoutAsync and ChangePasswordAsync take a
    /// Guid.
    /// </summary>
    Task<Result> EnrollMfaViaEmailAsync(string userId, CancellationToken cancellationToken);
    Task<Result> SendMfaEmailOtpAsync(string userId, CancellationToken cancellationToken);
    Task<Result<TokenResponse>> VerifyMfaAsync(MfaVerifyRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Finishes an MFA sign-in with a reset passkey instead of a code, and returns tokens like
    /// VerifyMfaAsync.
    /// </summary>
    Task<Result<TokenResponse>> VerifyMfaResetPasskeyAsync(MfaPasskeyVerifyRequest request, CancellationToken cancellationToken);
}

/// <summary>
/// OrganizationName is optional and defaults to null.
/// </summary>
public record RegisterRequest(string Email, string Password, string FirstName, string LastName, string? OrganizationName = null);

public record AccountVerificationRequest(string Token);

public record ResendAccountVerificationEmailRequest(string Email);

public record LoginRequest(string Email, string Password);

/// <summary>Either the tokens, or MfaRequired with the user id and method to finish sign-in through mfa/verify.</summary>
public record TokenResponse(
    string AccessToken,
    string RefreshToken,
    DateTime ExpiresAt,
    bool MfaRequired = false,
    Guid? UserId = null,
    string? MfaMethod = null);

/// <summary>
/// AccessToken is optional and defaults to null; only the refresh token is required.
/// </summary>
public record RefreshTokenRequest(string RefreshToken, string? AccessToken = null);

public record ForgotPasswordRequest(string Email);

/// <summary>
/// The e-mailed reset token travels with the e-mail address, the new password and its confirmation.
/// </summary>
public record ResetPasswordRequest(string Email, string ResetToken, string NewPassword, string ConfirmPassword);

/// <summary>
/// Wraps the user id as a string, the same form SendMfaEmailOtpAsync takes.
/// </summary>
public record SendMfaEmailOtpRequest(string UserId);

/// <summary>Code is the e-mailed one-time code, or the authenticator app's code.</summary>
public record MfaVerifyRequest(string UserId, string Code);

/// <summary>
/// Both values are strings; the user id is not a Guid here either.
/// </summary>
public record MfaPasskeyVerifyRequest(string UserId, string Passkey);
