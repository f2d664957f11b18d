/*
 * Names the actions written to the MFA audit log and produces the secrets used in multi-factor
 * sign-in: Base32 authenticator keys, TOTP checks through OtpNet, and six-digit e-mail codes drawn
 * from a cryptographic random source.
 */
using System.Security.Cryptography;
using OtpNet;

namespace MeldaLix.Infrastructure.Identity;

/// <summary>The MFA audit actions, and the codes: authenticator keys and their TOTP codes, e-mailed codes, reset passkeys.</summary>
public static class MfaCodes
{
    public const string EmailEnrolled = "EmailMfaEnrolled", EmailCodeSent = "EmailCodeSent",
        Verified = "MfaVerified", VerifyFailed = "MfaVerifyFailed",
        PasskeyUsed = "ResetPasskeyUsed", PasskeyFailed = "ResetPasskeyFailed", PasskeyGenerated = "ResetPasskeyGenerated",
        AuthenticatorKeyCreated = "AuthenticatorKeyCreated", AuthenticatorEnabled = "AuthenticatorEnabled",
        AuthenticatorFailed = "AuthenticatorSetupFailed", AuthenticatorRemoved = "AuthenticatorRemoved",
        AdminEnabled = "AdminMfaEnabled", AdminDisabled = "AdminMfaDisabled";

    /// <summary>
    /// 20 random bytes encode to a 32-character Base32 key, since 160 bits at 5 bits per character
    /// gives 32.
    /// </summary>
    public static string NewAuthenticatorKey() => Base32Encoding.ToString(KeyGeneration.GenerateRandomKey(20));

    /// <summary>
    /// Null or blank input is rejected before Base32 decoding. The code is trimmed and accepted
    /// within the RFC network-delay window, which is one time step either side of the current one.
    /// </summary>
    public static bool TotpMatches(string? key, string? code) =>
        !string.IsNullOrEmpty(key) && !string.IsNullOrWhiteSpace(code)
        && new Totp(Base32Encoding.ToBytes(key)).VerifyTotp(code.Trim(), out _, VerificationWindow.RfcSpecifiedNetworkDelay);

    /// <summary>
    /// GetInt32 excludes its upper bound, so values run from 0 to 999999. D6 pads with leading
    /// zeros, so 4217 becomes 004217.
    /// </summary>
    public static string NewEmailCode() => RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
}
