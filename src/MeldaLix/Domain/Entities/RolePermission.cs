/*
 * Grants a role view, create, update and delete flags on one module, plus a visibility level.
 */
using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public class RolePermission : BaseAuditableEntity
{
    /// <summary>The values VisibilityLevel takes (the visibility-levels lookup lists them).</summary>
    public static readonly string[] VisibilityLevels = ["Own", "Team", "Organization"];

    public Guid RoleId { get; set; }
    public Guid ModuleId { get; set; }
    public Module? Module { get; set; }
    public bool CanView { get; set; }
    public bool CanCreate { get; set; }
    public bool CanUpdate { get; set; }
    public bool CanDelete { get; set; }
    /// <summary>
    /// Defaults to Team. Because it is a plain string, nothing here checks it against
    /// VisibilityLevels.
    /// </summary>
    public string VisibilityLevel { get; set; } = "Team";
}
