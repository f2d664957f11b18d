/*
 * Adds the MFA audit log set to the shared context.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.Persistence;

public partial class ApplicationDbContext
{
    public DbSet<MfaAuditLog> MfaAuditLogs => Set<MfaAuditLog>();
}
