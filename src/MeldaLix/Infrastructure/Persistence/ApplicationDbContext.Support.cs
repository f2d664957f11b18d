/*
 * Holds support requests and the audit log, and builds the audit rows that SaveChangesAsync queues
 * just before it saves. Each added, modified or deleted auditable entity becomes one row, with its
 * values serialized as JSON and secret columns left out. The row's organization comes from the
 * record itself when it can, and otherwise from the caller's organization claim.
 */
using System.Text.Json;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.Persistence;

public partial class ApplicationDbContext
{
    public DbSet<SupportRequest> SupportRequests => Set<SupportRequest>();
    public DbSet<AuditLog> AuditLogs => Set<AuditLog>();

    /// <summary>Passwords, tokens, keys and codes: any organization member may read the audit log.</summary>
    private static readonly HashSet<string> Secrets =
    [
        nameof(User.PasswordHash), nameof(User.VerificationToken), nameof(User.PasswordResetToken), nameof(User.PasswordSetupToken),
        nameof(User.RefreshTokenHash), nameof(User.AuthenticatorKey), nameof(User.MfaEmailCode), nameof(User.ResetPasskeyHash),
    ];

    /// <summary>
    /// A modified record whose logged columns are all in this list is skipped. A change that also
    /// touches any other column is still logged.
    /// </summary>
    private static readonly string[] SessionStamps = [nameof(User.LastAccessAt), nameof(User.UpdatedAt), nameof(User.UpdatedBy)];

    /// <summary>Adds an AuditLog row for every added, modified or deleted auditable record.</summary>
    private async Task AddAuditLogsAsync(DateTime now, CancellationToken ct)
    {
        // Read once per save. It is null when the injected IUser does not also supply organization
        // ids.
        var claimOrg = _user is ICurrentOrganizationIdProvider provider ? await provider.GetCurrentOrganizationIdAsync(ct) : null;
        // ToList takes a snapshot of the entries first, so adding audit rows inside the loop does
        // not change the sequence being enumerated.
        var entries = ChangeTracker.Entries<BaseAuditableEntity>()
            .Where(e => e.State is EntityState.Added or EntityState.Modified or EntityState.Deleted).ToList();
        foreach (var e in entries)
        {
            // Added and deleted records log every column, while modified records log only changed
            // columns. Deleted records log original values; the others log current values. A
            // change that touches only secret columns leaves the dictionary empty, and the All
            // test below then skips the row.
            var props = e.Properties.Where(p => e.State != EntityState.Modified || p.IsModified)
                .Where(p => !Secrets.Contains(p.Metadata.Name))
                .ToDictionary(p => p.Metadata.Name, p => e.State == EntityState.Deleted ? p.OriginalValue : p.CurrentValue);
            // The inactivity stamp each signed-in request writes is no change worth a row.
            if (e.State == EntityState.Modified && props.Keys.All(SessionStamps.Contains))
                continue;
            // An Organization is its own organization. Other records use their OrganizationId
            // column when it holds a value, and fall back to the claim when it is null or when the
            // type has no such column.
            var org = e.Entity is Organization o ? o.Id
                : e.Metadata.FindProperty("OrganizationId") is { } op ? e.Property(op.Name).CurrentValue as Guid? ?? claimOrg : claimOrg;
            AuditLogs.Add(new AuditLog
            {
                OrganizationId = org,
                UserId = _user?.Id,
                Action = e.State switch { EntityState.Added => "Create", EntityState.Modified => "Update", _ => "Delete" },
                EntityName = e.Metadata.ClrType.Name,
                EntityId = e.Entity.Id.ToString(),
                Changes = JsonSerializer.Serialize(props),
                Timestamp = now,
            });
        }
    }
}
