/*
 * Adds the support request and audit log sets to the data context.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Common.Interfaces;

public partial interface IApplicationDbContext
{
    DbSet<SupportRequest> SupportRequests { get; }
    DbSet<AuditLog> AuditLogs { get; }
}
