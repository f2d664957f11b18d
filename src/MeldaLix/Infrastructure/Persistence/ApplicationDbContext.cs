/*
 * Defines the EF Core context: it is built with an optional current user, maps its model from
 * configuration classes, and overrides the async save. That save stamps creation and update
 * columns, then queues audit rows, then commits everything together.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.Persistence;

/// <summary>
/// The one DbContext. Each area declares its sets in a partial file of its own and its mapping in
/// IEntityTypeConfiguration classes, which OnModelCreating picks up from the assembly.
/// </summary>
public partial class ApplicationDbContext : DbContext, IApplicationDbContext
{
    /// <summary>
    /// Null when no IUser is supplied. The save then leaves CreatedBy and UpdatedBy unset, and
    /// audit rows carry no user.
    /// </summary>
    private readonly IUser? _user;

    public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options, IUser? user = null)
        : base(options)
    {
        _user = user;
    }

    public DbSet<Organization> Organizations => Set<Organization>();
    public DbSet<User> Users => Set<User>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(ApplicationDbContext).Assembly);
        // This runs after the assembly scan and adds a unique Email index on top of whatever the
        // User configuration declares.
        modelBuilder.Entity<User>().HasIndex(u => u.Email).IsUnique();
    }

    public override async Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        var now = DateTime.UtcNow;
        foreach (var entry in ChangeTracker.Entries<BaseAuditableEntity>())
        {
            if (entry.State == EntityState.Added)
            {
                entry.Entity.CreatedAt = now;
                // ??= keeps a CreatedBy the caller has already set. UpdatedBy below is always
                // overwritten, with null when there is no user.
                entry.Entity.CreatedBy ??= _user?.Id;
            }
            else if (entry.State == EntityState.Modified)
            {
                entry.Entity.UpdatedAt = now;
                entry.Entity.UpdatedBy = _user?.Id;
            }
        }

        // Runs after the stamps, so the logged changes include them (hence the session-stamp
        // skip), and before the base save, so the audit rows commit in the same call.
        await AddAuditLogsAsync(now, cancellationToken);
        return await base.SaveChangesAsync(cancellationToken);
    }
}
