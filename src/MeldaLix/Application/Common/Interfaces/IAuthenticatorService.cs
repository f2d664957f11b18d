using Ardalis.Result;

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>Authenticator app set-up (AuthenticatorController) and the MFA actions of security access.</summary>
public interface IAuthenticatorService
{
    Task<Result<MfaAuthenticatorTokenResponse>> GetAuthenticatorKeyAsync(ProfileUserIdRequest request, CancellationToken cancellationToken);
    Task<Result> AddAuthenticatorAsync(CreateMfaAuthTokenRequest request, CancellationToken cancellationToken);
    Task<Result> RemoveAuthenticatorAsync(ProfileUserIdRequest request, CancellationToken cancellationToken);
    Task<Result> SetAdminMfaEnforcementAsync(Guid userId, bool required, Guid? performedById, string? reason, CancellationToken cancellationToken);
    Task<Result<GenerateResetPasskeyResponse>> GenerateResetPasskeyAsync(Guid userId, Guid? performedById, string? reason, CancellationToken cancellationToken);
    Task<Result<List<MfaAuditLogEntry>>> GetMfaAuditLogsAsync(Guid userId, CancellationToken cancellationToken);
}

public record ProfileUserIdRequest(Guid UserId);

/// <summary>Code is the authenticator app's current code for the key that auth-token gave.</summary>
public record CreateMfaAuthTokenRequest(Guid UserId, string Code);

/// <summary>SharedKey is Base32; AuthenticatorUri is the otpauth:// link a QR code carries.</summary>
public record MfaAuthenticatorTokenResponse(string SharedKey, string AuthenticatorUri);

public record GenerateResetPasskeyResponse(string Passkey, DateTime ExpiresAt);

public record MfaAuditLogEntry(Guid Id, DateTime Timestamp, string Action, string? Reason, Guid? PerformedById, string? PerformedByEmail);
