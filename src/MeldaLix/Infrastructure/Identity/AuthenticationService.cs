/*
 * Runs the account lifecycle and token issuing against IApplicationDbContext users. Registration
 * stores a PasswordHasher hash and a plain verification token and mails the token; verification,
 * resend and password reset look users up by token or lowercased e-mail. AuthenticateAsync checks
 * the password, verification and status, then either opens a ten-minute MFA window or calls
 * IssueTokensAsync, which signs a JWT and replaces the stored refresh token hash.
 * RefreshTokenAsync and the MFA step also end in IssueTokensAsync, so each new token pair
 * overwrites the user's previous refresh hash.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Ardalis.Result;
using MeldaLix.Admin.Domain.Enums;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using OtpNet;

namespace MeldaLix.Infrastructure.Identity;

/// <summary>
/// Accounts and sign-in: passwords hashed with PasswordHasher, tokens for verification and reset mailed
/// through IEmailSender, a JWT access token plus a refresh token kept hashed on the user, and the MFA step.
/// </summary>
public partial class AuthenticationService : IAuthenticationService
{
    private static readonly PasswordHasher<User> Hasher = new();
    private readonly IApplicationDbContext _db;
    private readonly IEmailSender _mail;
    private readonly IUser _currentUser;
    private readonly ICurrentOrganizationIdProvider _currentOrg;
    /// <summary>
    /// The options value is read once at construction, so later option changes do not reach this
    /// instance.
    /// </summary>
    private readonly JwtOptions _jwt;

    public AuthenticationService(IApplicationDbContext db, IEmailSender mail, IUser currentUser, ICurrentOrganizationIdProvider currentOrg, IOptions<JwtOptions> jwt)
    {
        _db = db;
        _mail = mail;
        _currentUser = currentUser;
        _currentOrg = currentOrg;
        _jwt = jwt.Value;
    }

    /// <summary>
    /// Hex of cryptographically random bytes: the default 16 bytes give 32 hex characters, 32 bytes
    /// for refresh tokens give 64, and 6 bytes for reset passkeys give 12.
    /// </summary>
    public static string NewToken(int bytes = 16) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes));

    /// <summary>
    /// Uppercase hex SHA-256 of the UTF-8 bytes, 64 characters; with no salt, equal inputs give
    /// equal hashes, so a stored hash can be matched by equality inside a query.
    /// </summary>
    public static string Hash(string value) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value)));

    private static ValidationError Error(string message) => new(message);

    /// <summary>
    /// Returns null when the password is non-blank and at least 8 characters, with no other rule;
    /// for example "abcdefg" (7 characters) fails and "abcdefgh" passes.
    /// </summary>
    private static string? PasswordProblem(string? password) =>
        string.IsNullOrWhiteSpace(password) || password.Length < 8 ? "Password must have at least 8 characters." : null;

    /// <summary>
    /// Both sides are lowercased, so a stored address in any case matches the trimmed input.
    /// </summary>
    private Task<User?> FindByEmailAsync(string email, CancellationToken ct)
    {
        var normalized = email.Trim().ToLower();
        return _db.Users.Include(u => u.Organization).FirstOrDefaultAsync(u => u.Email.ToLower() == normalized, ct);
    }

    /// <summary>
    /// An id that is null or not a Guid gives null without a database query.
    /// </summary>
    private Task<User?> FindByIdAsync(string? id, CancellationToken ct) =>
        Guid.TryParse(id, out var guid)
            ? _db.Users.Include(u => u.Organization).FirstOrDefaultAsync(u => u.Id == guid, ct)
            : Task.FromResult<User?>(null);

    /// <summary>
    /// Validation runs in order: the e-mail must contain an @, then the password length, then no
    /// existing account under the same case-insensitive e-mail.
    /// </summary>
    public async Task<Result> RegisterAsync(RegisterRequest request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.Email) || !request.Email.Contains('@'))
            return Result.Invalid(Error("A valid email is required."));
        if (PasswordProblem(request.Password) is { } problem)
            return Result.Invalid(Error(problem));
        if (await FindByEmailAsync(request.Email, cancellationToken) is not null)
            return Result.Conflict("An account with this email already exists.");

        // The verification token is stored in plain form, unlike reset tokens and passkeys,
        // because VerifyAccountAsync compares it directly.
        var user = new User
        {
            Email = request.Email.Trim().ToLower(),
            FirstName = request.FirstName?.Trim() ?? string.Empty,
            LastName = request.LastName?.Trim() ?? string.Empty,
            VerificationToken = NewToken()
        };
        // The hash is computed after the user object exists because HashPassword takes the user as
        // an argument.
        user.PasswordHash = Hasher.HashPassword(user, request.Password);
        // A non-blank organization name creates a new Organization saved with the user; otherwise
        // OrganizationId stays null and issued tokens carry no organization claim.
        if (!string.IsNullOrWhiteSpace(request.OrganizationName))
            user.Organization = new Organization { Name = request.OrganizationName.Trim() };
        _db.Users.Add(user);
        await _db.SaveChangesAsync(cancellationToken);
        // Mail is sent after the save, so a failed send leaves a saved, unverified account that
        // ResendAccountVerificationEmailAsync can recover.
        await SendVerificationAsync(user, cancellationToken);
        return Result.Success();
    }

    private Task SendVerificationAsync(User user, CancellationToken ct) =>
        _mail.SendAsync(user.Email, "Verify your MeldaLix account",
            $"Verification token: {user.VerificationToken}", ct);

    /// <summary>
    /// Matches the trimmed token exactly; clearing it makes a second use give NotFound and stops
    /// AuthenticateAsync from treating the user as pending.
    /// </summary>
    public async Task<Result> VerifyAccountAsync(AccountVerificationRequest request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.Token))
            return Result.Invalid(Error("Token is required."));
        var user = await _db.Users.FirstOrDefaultAsync(u => u.VerificationToken == request.Token.Trim(), cancellationToken);
        if (user is null)
            return Result.NotFound();
        user.IsVerified = true;
        user.VerificationToken = null;
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Unknown addresses give NotFound and verified ones Conflict; the new token replaces the old
    /// one, so only the latest mailed token verifies.
    /// </summary>
    public async Task<Result> ResendAccountVerificationEmailAsync(ResendAccountVerificationEmailRequest request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.Email))
            return Result.Invalid(Error("Email is required."));
        var user = await FindByEmailAsync(request.Email, cancellationToken);
        if (user is null)
            return Result.NotFound();
        if (user.IsVerified)
            return Result.Conflict("The account is already verified.");
        user.VerificationToken = NewToken();
        await _db.SaveChangesAsync(cancellationToken);
        await SendVerificationAsync(user, cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// An unknown e-mail, an empty stored hash and a wrong password all return the same
    /// Unauthorized message.
    /// </summary>
    public async Task<Result<TokenResponse>> AuthenticateAsync(LoginRequest request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.Email) || string.IsNullOrEmpty(request.Password))
            return Result<TokenResponse>.Invalid(Error("Email and password are required."));
        var user = await FindByEmailAsync(request.Email, cancellationToken);
        if (user is null || string.IsNullOrEmpty(user.PasswordHash)
            || Hasher.VerifyHashedPassword(user, user.PasswordHash, request.Password) == PasswordVerificationResult.Failed)
            return Result<TokenResponse>.Unauthorized("Invalid email or password.");
        // Self-registered accounts wait for their mailed token; users made by an admin carry none.
        if (!user.IsVerified && user.VerificationToken is not null)
            return Result<TokenResponse>.Forbidden("The account is not verified yet.");
        // The verification and status checks come after the password check, so a wrong password
        // never reveals that an account is unverified or suspended.
        if (user.Status != UserStatus.Active)
            return Result<TokenResponse>.Forbidden("The account is not active.");

        // When MFA is due no tokens are issued: the response carries empty token strings, the
        // window end, a true flag, the user id and the method to use.
        if (MfaDue(user))
        {
            // Opens the ten-minute window that SendMfaEmailOtpAsync and FinishMfaAsync require; it
            // is saved here because IssueTokensAsync does not run on this path.
            user.MfaPendingUntil = DateTime.UtcNow.AddMinutes(10);
            await _db.SaveChangesAsync(cancellationToken);
            // Any method other than Authenticator, including None when MFA is only enforced, is
            // reported as Email.
            var method = user.MfaMethod == MfaMethod.Authenticator ? MfaMethod.Authenticator : MfaMethod.Email;
            return new TokenResponse(string.Empty, string.Empty, user.MfaPendingUntil.Value, true, user.Id, method.ToString());
        }
        return await IssueTokensAsync(user, cancellationToken);
    }

    /// <summary>MFA applies when the user enrolled, an admin enforced it, or the organization requires it.</summary>
    private static bool MfaApplies(User user) =>
        user.MfaRequired || user.MfaMethod != MfaMethod.None || user.Organization?.MfaRequiredForAllUsers == true;

    /// <summary>
    /// MFA is skipped only when the organization's frequency is not EveryLogin and the last MFA
    /// success is under 24 hours old; a user with no organization counts as not EveryLogin, and a
    /// null LastMfaVerifiedAt always makes MFA due. Example: verified 3 hours ago with the
    /// frequency unset gives no MFA step.
    /// </summary>
    private static bool MfaDue(User user) =>
        MfaApplies(user)
        && !(user.Organization?.MfaFrequency != "EveryLogin" && user.LastMfaVerifiedAt > DateTime.UtcNow.AddHours(-24));

    /// <summary>
    /// Claims are the user id, the e-mail and, only when set, the organization id; the token is
    /// HMAC-SHA256 signed with the UTF-8 bytes of the configured key and is valid from now for
    /// AccessTokenExpiryMinutes.
    /// </summary>
    private async Task<Result<TokenResponse>> IssueTokensAsync(User user, CancellationToken ct)
    {
        var now = DateTime.UtcNow;
        var expires = now.AddMinutes(_jwt.AccessTokenExpiryMinutes);
        var claims = new List<Claim> { new(ClaimTypes.NameIdentifier, user.Id.ToString()), new(ClaimTypes.Email, user.Email) };
        if (user.OrganizationId is { } orgId)
            claims.Add(new Claim(CurrentUser.OrganizationIdClaim, orgId.ToString()));
        var accessToken = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
            _jwt.Issuer, _jwt.Audience, claims, now, expires,
            new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_jwt.SigningKey)), SecurityAlgorithms.HmacSha256)));

        // A new 64-character refresh token replaces any earlier one; only one hash is kept, so
        // each user has at most one usable refresh token.
        var refreshToken = NewToken(32);
        user.RefreshTokenHash = Hash(refreshToken);
        user.RefreshTokenExpiresAt = now.AddDays(_jwt.RefreshTokenExpiryDays);
        user.LastAccessAt = now; // a new session starts the inactivity clock anew
        // Clearing the pending window ends the MFA step, so a code cannot finish a second sign-in
        // without a new password step.
        user.MfaPendingUntil = null;
        await _db.SaveChangesAsync(ct);
        // The plain refresh token is returned only in this response; the database holds its hash.
        return new TokenResponse(accessToken, refreshToken, expires);
    }

    /// <summary>
    /// The lookup matches hash and unexpired date in one query; a match rotates both tokens through
    /// IssueTokensAsync, so each refresh token works once.
    /// </summary>
    public async Task<Result<TokenResponse>> RefreshTokenAsync(RefreshTokenRequest request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.RefreshToken))
            return Result<TokenResponse>.Invalid(Error("Refresh token is required."));
        var hash = Hash(request.RefreshToken.Trim());
        // The issue time is derived as expiry minus the current RefreshTokenExpiryDays: with 7
        // days and an expiry on day 10, issue is day 3, so a force-logout on day 4 rejects the
        // token.
        var user = await _db.Users.FirstOrDefaultAsync(u => u.RefreshTokenHash == hash && u.RefreshTokenExpiresAt > DateTime.UtcNow, cancellationToken);
        // Force-logout (SessionsRevokedAt) voids refresh tokens issued before it.
        if (user is null || user.SessionsRevokedAt > user.RefreshTokenExpiresAt!.Value.AddDays(-_jwt.RefreshTokenExpiryDays))
            return Result<TokenResponse>.Unauthorized("Invalid or expired refresh token.");
        // The access token is optional; when sent, its subject must equal this user's id, and an
        // unreadable token counts as a mismatch. ReadJwtToken only parses, so an expired access
        // token still passes this check.
        if (!string.IsNullOrEmpty(request.AccessToken))
        {
            var handler = new JwtSecurityTokenHandler();
            var subject = handler.CanReadToken(request.AccessToken)
                ? handler.ReadJwtToken(request.AccessToken).Claims.FirstOrDefault(c => c.Type == ClaimTypes.NameIdentifier)?.Value
                : null;
            if (subject != user.Id.ToString())
                return Result<TokenResponse>.Unauthorized("The tokens do not belong together.");
        }
        return await IssueTokensAsync(user, cancellationToken);
    }

    /// <summary>
    /// Clears only the stored refresh token; the access token is not touched here.
    /// </summary>
    public async Task<Result> LogoutAsync(Guid userId, CancellationToken cancellationToken)
    {
        var user = await _db.Users.FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        if (user is null)
            return Result.NotFound();
        user.RefreshTokenHash = null;
        user.RefreshTokenExpiresAt = null;
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Stores only the hash of the reset token, with a one-hour expiry; a new request replaces an
    /// earlier token, and unknown addresses give NotFound.
    /// </summary>
    public async Task<Result> SendResetPasswordEmailAsync(ForgotPasswordRequest request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.Email))
            return Result.Invalid(Error("Email is required."));
        var user = await FindByEmailAsync(request.Email, cancellationToken);
        if (user is null)
            return Result.NotFound();
        var token = NewToken();
        user.PasswordResetToken = Hash(token);
        user.PasswordResetExpiresAt = DateTime.UtcNow.AddHours(1);
        await _db.SaveChangesAsync(cancellationToken);
        await _mail.SendAsync(user.Email, "Reset your MeldaLix password",
            $"Reset token: {token}", cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Checks run in order: both fields present, new password length, confirmation match, user
    /// found, then token hash and expiry.
    /// </summary>
    public async Task<Result> ResetPasswordAsync(ResetPasswordRequest request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.Email) || string.IsNullOrWhiteSpace(request.ResetToken))
            return Result.Invalid(Error("Email and reset token are required."));
        if (PasswordProblem(request.NewPassword) is { } problem)
            return Result.Invalid(Error(problem));
        if (request.NewPassword != request.ConfirmPassword)
            return Result.Invalid(Error("The passwords do not match."));
        var user = await FindByEmailAsync(request.Email, cancellationToken);
        if (user is null)
            return Result.NotFound();
        if (user.PasswordResetToken != Hash(request.ResetToken.Trim()) || !(user.PasswordResetExpiresAt > DateTime.UtcNow))
            return Result.Invalid(Error("Invalid or expired reset token."));
        user.PasswordHash = Hasher.HashPassword(user, request.NewPassword);
        user.PasswordResetToken = null;
        user.PasswordResetExpiresAt = null;
        user.IsVerified = true; // the mailed token proves the address
        // Dropping the refresh hash stops the current session from being refreshed; the expiry
        // field stays set but cannot match without a hash.
        user.RefreshTokenHash = null;
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// The current password is checked before the new one, and unlike a reset, the refresh token,
    /// the verification state and the MFA state are all kept.
    /// </summary>
    public async Task<Result> ChangePasswordAsync(Guid userId, string currentPassword, string newPassword, CancellationToken cancellationToken)
    {
        var user = await _db.Users.FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        if (user is null)
            return Result.NotFound("User not found.");
        if (string.IsNullOrEmpty(currentPassword) || string.IsNullOrEmpty(user.PasswordHash)
            || Hasher.VerifyHashedPassword(user, user.PasswordHash, currentPassword) == PasswordVerificationResult.Failed)
            return Result.Invalid(Error("The current password is wrong."));
        if (PasswordProblem(newPassword) is { } problem)
            return Result.Invalid(Error(problem));
        user.PasswordHash = Hasher.HashPassword(user, newPassword);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
