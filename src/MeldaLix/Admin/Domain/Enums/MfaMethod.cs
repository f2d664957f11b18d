namespace MeldaLix.Admin.Domain.Enums;

/// <summary>The second factor a user has set up.</summary>
public enum MfaMethod
{
    None,
    Email,
    Authenticator
}
