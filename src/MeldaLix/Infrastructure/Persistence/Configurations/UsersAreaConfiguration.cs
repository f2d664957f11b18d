/*
 * Maps the user area: user numbers, the role link, module access, role permissions, column
 * preferences, and the seeded list of modules.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MeldaLix.Infrastructure.Persistence.Configurations;

public class UserUsersConfiguration : IEntityTypeConfiguration<User>
{
    public void Configure(EntityTypeBuilder<User> builder)
    {
        // An identity column by default means the database fills Number unless a value is given.
        // The unique index below keeps numbers distinct.
        builder.Property(u => u.Number).UseIdentityByDefaultColumn();
        builder.HasIndex(u => u.Number).IsUnique();
        // SetNull means deleting a role leaves its users without a role instead of deleting them.
        builder.HasOne(u => u.Role).WithMany().HasForeignKey(u => u.RoleId).OnDelete(DeleteBehavior.SetNull);
        builder.HasMany(u => u.ModuleAccess).WithOne().HasForeignKey(a => a.UserId);
    }
}

public class UserModuleAccessConfiguration : IEntityTypeConfiguration<UserModuleAccess>
{
    /// <summary>
    /// The composite key allows a user at most one access row per module.
    /// </summary>
    public void Configure(EntityTypeBuilder<UserModuleAccess> builder) => builder.HasKey(a => new { a.UserId, a.ModuleId });
}

public class RoleConfiguration : IEntityTypeConfiguration<Role>
{
    public void Configure(EntityTypeBuilder<Role> builder) =>
        builder.HasMany(r => r.Permissions).WithOne().HasForeignKey(p => p.RoleId);
}

public class ColumnPreferenceConfiguration : IEntityTypeConfiguration<ColumnPreference>
{
    /// <summary>
    /// Allows one saved preference per user and table key.
    /// </summary>
    public void Configure(EntityTypeBuilder<ColumnPreference> builder) =>
        builder.HasIndex(p => new { p.UserId, p.TableKey }).IsUnique();
}

/// <summary>The fixed list of modules, seeded with fixed ids.</summary>
public class ModuleConfiguration : IEntityTypeConfiguration<Module>
{
    private static readonly string[] Names =
        ["Users", "Roles", "Organizations", "Payers", "Plans", "Code Sets", "Entities", "Fee Schedules", "AR Analysis", "Settings"];

    public void Configure(EntityTypeBuilder<Module> builder)
    {
        builder.HasIndex(m => m.Number).IsUnique();
        // Ids and numbers come from list position. Users, first, gets number 1 and an id ending in
        // 000000000001; Settings, tenth, gets 10. Inserting or reordering names shifts every
        // module after that point. The fixed CreatedAt keeps the seed data unchanged between model
        // builds.
        builder.HasData(Names.Select((name, i) => new Module
        {
            Id = new Guid($"00000000-0000-0000-0000-{i + 1:D12}"),
            Number = i + 1,
            Name = name,
            CreatedAt = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc)
        }));
    }
}
