using MeldaLix.Domain.Enums;

namespace MeldaLix.Api.Controllers;

// ── Request records ───────────────────────────────────────────────────────────
// Pure C# — no [Required] / [StringLength] attributes.

public record UpdateUserRequest(
    string? UserName,
    string Email,
    Guid? OrganizationId,
    Guid? RoleId,
    List<Guid> ModuleIds,
    UserStatus Status,
    string? NewPassword = null);
