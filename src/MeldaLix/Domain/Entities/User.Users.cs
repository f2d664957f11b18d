using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>User fields of the users, roles and profile area.</summary>
public partial class User
{
    /// <summary>Numeric id used by the admin-user and legacy-user routes (identity column).</summary>
    public int Number { get; set; }
    public string UserName { get; set; } = string.Empty;
    public string? Phone { get; set; }
    public string? ProfilePictureUrl { get; set; }
    public UserStatus Status { get; set; } = UserStatus.Active;
    public Guid? RoleId { get; set; }
    public Role? Role { get; set; }
    /// <summary>True for the admin users of the admin-users endpoints.</summary>
    public bool IsAdminUser { get; set; }
    public Guid? ManagerId { get; set; }
    /// <summary>Single-use token of the first-password and reset-password mails.</summary>
    public string? PasswordSetupToken { get; set; }
    public DateTime? PasswordSetupTokenExpiresAt { get; set; }
    /// <summary>Set by force-logout: refresh tokens issued before it are no longer valid.</summary>
    public DateTime? SessionsRevokedAt { get; set; }
    public List<UserModuleAccess> ModuleAccess { get; set; } = new();
}
