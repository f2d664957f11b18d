/*
 * Names a role together with its per-module permissions. OrganizationId is nullable, so a role may
 * belong to no organization.
 */
using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public class Role : BaseAuditableEntity
{
    public Guid? OrganizationId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public List<RolePermission> Permissions { get; set; } = new();
}
