/*
 * Binds the Jwt configuration section: issuer, audience, signing key, and token lifetimes that
 * default to 60 minutes for access tokens and 7 days for refresh tokens.
 */
namespace MeldaLix.Infrastructure.Identity;

public class JwtOptions
{
    public const string SectionName = "Jwt";

    public string Issuer { get; set; } = string.Empty;
    public string Audience { get; set; } = string.Empty;
    public string SigningKey { get; set; } = string.Empty;
    public int AccessTokenExpiryMinutes { get; set; } = 60;
    public int RefreshTokenExpiryDays { get; set; } = 7;
}
