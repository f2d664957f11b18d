/*
 * Completes the second sign-in step once AuthenticateAsync has set MfaPendingUntil.
 * EnrollMfaViaEmailAsync switches a reachable user to e-mail MFA, and SendMfaEmailOtpAsync stores
 * the SHA-256 hash of a fresh code for ten minutes and mails the plain code. Both verify methods
 * go through FinishMfaAsync, which checks the pending window, runs a method-specific acceptance
 * test and logs the outcome to MfaAuditLogs. On success it clears the e-mail code and calls
 * IssueTokensAsync, which saves every change and closes the pending window.
 */
using Ardalis.Result;
using MeldaLix.Admin.Domain.Enums;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Users;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.Identity;

/// <summary>
/// The MFA step of sign-in: after the password step (AuthenticateAsync sets MfaPendingUntil) the user
/// finishes with an e-mailed code, an authenticator code or an admin-made reset passkey.
/// </summary>
public partial class AuthenticationService
{
    /// <summary>
    /// The user is looked up only among those CurrentUsers.ReachableAsync returns, so an unparsable
    /// id or one outside that set gives NotFound; a user already on e-mail MFA gets Conflict.
    /// </summary>
    public async Task<Result> EnrollMfaViaEmailAsync(string userId, CancellationToken cancellationToken)
    {
        // The caller enrolls themself (AuthController holds the id to the caller's own).
        var user = Guid.TryParse(userId, out var id)
            ? await (await CurrentUsers.ReachableAsync(_db, _currentUser, _currentOrg, cancellationToken)).FirstOrDefaultAsync(u => u.Id == id, cancellationToken)
            : null;
        if (user is null)
            return Result.NotFound();
        if (user.MfaMethod == MfaMethod.Email)
            return Result.Conflict("E-mail MFA is already enrolled.");
        user.MfaMethod = MfaMethod.Email;
        // The audit row names the caller as performer when their id parses as a Guid, and null
        // otherwise.
        _db.MfaAuditLogs.Add(MfaAuditLog.For(user, MfaCodes.EmailEnrolled, Guid.TryParse(_currentUser.Id, out var callerId) ? callerId : null));
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Users for whom no MFA applies get NotFound, and users outside a live pending window get
    /// Invalid; each call replaces any earlier code, so only the latest mailed code verifies.
    /// </summary>
    public async Task<Result> SendMfaEmailOtpAsync(string userId, CancellationToken cancellationToken)
    {
        var user = await FindByIdAsync(userId, cancellationToken);
        if (user is null || !MfaApplies(user))
            return Result.NotFound();
        if (!(user.MfaPendingUntil > DateTime.UtcNow))
            return Result.Invalid(Error("Sign in with your password first."));
        var code = MfaCodes.NewEmailCode();
        // Only the hash is stored, and it is saved before the mail goes out, so a failed send
        // still leaves the new code in place.
        user.MfaEmailCode = Hash(code);
        user.MfaEmailCodeExpiresAt = DateTime.UtcNow.AddMinutes(10);
        _db.MfaAuditLogs.Add(MfaAuditLog.For(user, MfaCodes.EmailCodeSent));
        await _db.SaveChangesAsync(cancellationToken);
        await _mail.SendAsync(user.Email, "Your MeldaLix verification code", $"Verification code: {code}", cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Passes on a TOTP match, tried only when the method is Authenticator, or on the stored e-mail
    /// code hash while unexpired; the e-mail branch does not look at MfaMethod, so any unexpired
    /// sent code passes.
    /// </summary>
    public Task<Result<TokenResponse>> VerifyMfaAsync(MfaVerifyRequest request, CancellationToken cancellationToken) =>
        FinishMfaAsync(request.UserId, request.Code, MfaCodes.Verified, MfaCodes.VerifyFailed, (user, code) =>
            (user.MfaMethod == MfaMethod.Authenticator && MfaCodes.TotpMatches(user.AuthenticatorKey, code))
            || (user.MfaEmailCode == Hash(code) && user.MfaEmailCodeExpiresAt > DateTime.UtcNow), cancellationToken);

    /// <summary>A valid passkey signs in once and clears the authenticator, so the user can set up a new one.</summary>
    public Task<Result<TokenResponse>> VerifyMfaResetPasskeyAsync(MfaPasskeyVerifyRequest request, CancellationToken cancellationToken) =>
        FinishMfaAsync(request.UserId, request.Passkey, MfaCodes.PasskeyUsed, MfaCodes.PasskeyFailed, (user, passkey) =>
        {
            // Compares against the SHA-256 hex of the submitted passkey; a null or past expiry
            // rejects it, and nothing is changed on rejection.
            if (user.ResetPasskeyHash != Hash(passkey) || !(user.ResetPasskeyExpiresAt > DateTime.UtcNow))
                return false;
            // Clearing the hash makes the passkey single-use; these edits are saved by
            // IssueTokensAsync, the only save on the success path.
            user.ResetPasskeyHash = null;
            user.ResetPasskeyExpiresAt = null;
            user.AuthenticatorKey = null;
            // E-mail enrolment survives a passkey reset; only an Authenticator method drops to
            // None.
            if (user.MfaMethod == MfaMethod.Authenticator)
                user.MfaMethod = MfaMethod.None;
            return true;
        }, cancellationToken);

    /// <summary>
    /// Steps run in a fixed order: code present, user found, pending window open, then the
    /// acceptance test; an audit row is written only once the first three pass.
    /// </summary>
    private async Task<Result<TokenResponse>> FinishMfaAsync(string userId, string? code, string successAction, string failAction,
        Func<User, string, bool> accepts, CancellationToken ct)
    {
        // A blank code is rejected before any lookup, so it leaves no audit row.
        if (string.IsNullOrWhiteSpace(code))
            return Result<TokenResponse>.Invalid(Error("A code is required."));
        var user = await FindByIdAsync(userId, ct);
        if (user is null)
            return Result<TokenResponse>.NotFound();
        if (!(user.MfaPendingUntil > DateTime.UtcNow))
            return Result<TokenResponse>.Invalid(Error("Sign in with your password first."));
        // The code is trimmed before the test, so surrounding spaces do not cause a failure.
        if (!accepts(user, code.Trim()))
        {
            // A failure is saved at once together with its audit row, since no tokens are issued
            // on this path.
            _db.MfaAuditLogs.Add(MfaAuditLog.For(user, failAction));
            await _db.SaveChangesAsync(ct);
            return Result<TokenResponse>.Invalid(Error("Invalid or expired code."));
        }
        // LastMfaVerifiedAt feeds the 24-hour skip in MfaDue; the e-mail code is cleared on any
        // success, including a TOTP or passkey success.
        user.LastMfaVerifiedAt = DateTime.UtcNow;
        user.MfaEmailCode = null;
        user.MfaEmailCodeExpiresAt = null;
        _db.MfaAuditLogs.Add(MfaAuditLog.For(user, successAction));
        // IssueTokensAsync saves all the changes above along with the audit row and clears
        // MfaPendingUntil.
        return await IssueTokensAsync(user, ct);
    }
}
