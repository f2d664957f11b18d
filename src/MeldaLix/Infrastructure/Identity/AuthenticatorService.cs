/*
 * Handles authenticator key creation and confirmation, authenticator removal, admin MFA
 * enforcement, reset passkeys and the audit trail, all for users that CurrentUsers.ReachableAsync
 * lets the caller see. Every mutating method passes a lambda to ChangeAsync, which loads the user,
 * applies the lambda, logs the action code it returns to MfaAuditLogs and saves. A null action
 * code means bad input and nothing is saved; a code ending in Failed is saved but reported as
 * Invalid. The passkey hash uses AuthenticationService.Hash so that VerifyMfaResetPasskeyAsync can
 * compare against it.
 */
using Ardalis.Result;
using MeldaLix.Admin.Domain.Enums;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Users;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.Identity;

/// <summary>
/// Authenticator app set-up and the administrator's MFA actions, on users of the caller's organization
/// (or the caller); each change writes an MfaAuditLog row.
/// </summary>
public class AuthenticatorService(IApplicationDbContext db, IUser currentUser, ICurrentOrganizationIdProvider currentOrg) : IAuthenticatorService
{
    /// <summary>
    /// Null when the current user id is missing or not a Guid; it serves as the default performer
    /// in audit rows.
    /// </summary>
    private Guid? CallerId => Guid.TryParse(currentUser.Id, out var id) ? id : null;

    private async Task<User?> FindAsync(Guid userId, CancellationToken ct) =>
        await (await CurrentUsers.ReachableAsync(db, currentUser, currentOrg, ct)).FirstOrDefaultAsync(u => u.Id == userId, ct);

    /// <summary>
    /// The lambda's return value decides the outcome: null gives Invalid with no save, a code
    /// ending in Failed is logged and saved but returned as Invalid, and any other code is logged
    /// and returned as success.
    /// </summary>
    private async Task<Result> ChangeAsync(Guid userId, Func<User, string?> change, Guid? performedById, string? reason, CancellationToken ct)
    {
        var user = await FindAsync(userId, ct);
        if (user is null)
            return Result.NotFound();
        var action = change(user);
        if (action is null)
            return Result.Invalid(new ValidationError("Invalid request."));
        // An explicit performer takes precedence over the caller; both may be null.
        db.MfaAuditLogs.Add(MfaAuditLog.For(user, action, performedById ?? CallerId, reason));
        await db.SaveChangesAsync(ct);
        return action.EndsWith("Failed") ? Result.Invalid(new ValidationError("Invalid code.")) : Result.Success();
    }

    /// <summary>
    /// The key is written before any confirmation, so the stored key that VerifyMfaAsync checks
    /// changes as soon as this runs.
    /// </summary>
    public async Task<Result<MfaAuthenticatorTokenResponse>> GetAuthenticatorKeyAsync(ProfileUserIdRequest request, CancellationToken cancellationToken)
    {
        var key = MfaCodes.NewAuthenticatorKey();
        string? email = null;
        var result = await ChangeAsync(request.UserId, user =>
        {
            // The new key counts once set-auth-token confirms a code; until then the old method stays.
            user.AuthenticatorKey = key;
            // The e-mail is captured inside the lambda because the user is loaded only within
            // ChangeAsync.
            email = user.Email;
            return MfaCodes.AuthenticatorKeyCreated;
        }, null, null, cancellationToken);
        // Any failure is reported as NotFound; since the lambda always returns a code, only a
        // missing user can fail here.
        if (!result.IsSuccess)
            return Result<MfaAuthenticatorTokenResponse>.NotFound();
        // The otpauth URI carries the escaped e-mail as label, the same key as secret and six
        // digits, for enrolment in an authenticator app.
        return new MfaAuthenticatorTokenResponse(key,
            $"otpauth://totp/MeldaLix:{Uri.EscapeDataString(email!)}?secret={key}&issuer=MeldaLix&digits=6");
    }

    /// <summary>
    /// Needs a stored key from GetAuthenticatorKeyAsync and a non-blank code, or nothing is saved;
    /// a wrong code is logged as AuthenticatorFailed and reported Invalid, and a right one makes
    /// Authenticator the method.
    /// </summary>
    public Task<Result> AddAuthenticatorAsync(CreateMfaAuthTokenRequest request, CancellationToken cancellationToken) =>
        ChangeAsync(request.UserId, user =>
        {
            if (string.IsNullOrEmpty(user.AuthenticatorKey) || string.IsNullOrWhiteSpace(request.Code))
                return null;
            if (!MfaCodes.TotpMatches(user.AuthenticatorKey, request.Code))
                return MfaCodes.AuthenticatorFailed;
            user.MfaMethod = MfaMethod.Authenticator;
            return MfaCodes.AuthenticatorEnabled;
        }, null, null, cancellationToken);

    /// <summary>
    /// Always removes the key, but drops the method to None only when it was Authenticator, so
    /// e-mail MFA remains.
    /// </summary>
    public Task<Result> RemoveAuthenticatorAsync(ProfileUserIdRequest request, CancellationToken cancellationToken) =>
        ChangeAsync(request.UserId, user =>
        {
            user.AuthenticatorKey = null;
            if (user.MfaMethod == MfaMethod.Authenticator)
                user.MfaMethod = MfaMethod.None;
            return MfaCodes.AuthenticatorRemoved;
        }, null, null, cancellationToken);

    /// <summary>
    /// Sets only the admin flag; MfaMethod is unchanged, so an enforced user with no method goes
    /// through e-mail MFA at sign-in.
    /// </summary>
    public Task<Result> SetAdminMfaEnforcementAsync(Guid userId, bool required, Guid? performedById, string? reason, CancellationToken cancellationToken) =>
        ChangeAsync(userId, user =>
        {
            user.MfaRequired = required;
            return required ? MfaCodes.AdminEnabled : MfaCodes.AdminDisabled;
        }, performedById, reason, cancellationToken);

    /// <summary>
    /// The plain passkey is 12 hex characters from six random bytes and is valid for 24 hours; only
    /// its hash is stored, and the plain value is returned once to the caller.
    /// </summary>
    public async Task<Result<GenerateResetPasskeyResponse>> GenerateResetPasskeyAsync(Guid userId, Guid? performedById, string? reason, CancellationToken cancellationToken)
    {
        var passkey = AuthenticationService.NewToken(6);
        var expires = DateTime.UtcNow.AddHours(24);
        var result = await ChangeAsync(userId, user =>
        {
            user.ResetPasskeyHash = AuthenticationService.Hash(passkey);
            user.ResetPasskeyExpiresAt = expires;
            return MfaCodes.PasskeyGenerated;
        }, performedById, reason, cancellationToken);
        // Any failure, which here can only be a missing user, is reported as NotFound.
        return result.IsSuccess ? new GenerateResetPasskeyResponse(passkey, expires) : Result<GenerateResetPasskeyResponse>.NotFound();
    }

    /// <summary>
    /// Reachability is checked first, so logs of users outside the caller's scope are not listed;
    /// the left join keeps rows whose performer is null or no longer exists, newest first.
    /// </summary>
    public async Task<Result<List<MfaAuditLogEntry>>> GetMfaAuditLogsAsync(Guid userId, CancellationToken cancellationToken)
    {
        if (await FindAsync(userId, cancellationToken) is null)
            return Result<List<MfaAuditLogEntry>>.NotFound();
        return await (from l in db.MfaAuditLogs
                      where l.UserId == userId
                      join p in db.Users on l.PerformedById equals p.Id into performers
                      from p in performers.DefaultIfEmpty()
                      orderby l.CreatedAt descending
                      select new MfaAuditLogEntry(l.Id, l.CreatedAt, l.Action, l.Reason, l.PerformedById, p == null ? null : p.Email))
            .ToListAsync(cancellationToken);
    }
}
