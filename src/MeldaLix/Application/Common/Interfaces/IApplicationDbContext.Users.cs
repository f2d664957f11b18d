/*
 * Adds roles, modules, role permissions, per-user module access and column preferences; both
 * column preference handlers use ColumnPreferences.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Common.Interfaces;

public partial interface IApplicationDbContext
{
    DbSet<Role> Roles { get; }
    DbSet<Module> Modules { get; }
    DbSet<RolePermission> RolePermissions { get; }
    DbSet<UserModuleAccess> UserModuleAccess { get; }
    DbSet<ColumnPreference> ColumnPreferences { get; }
}
