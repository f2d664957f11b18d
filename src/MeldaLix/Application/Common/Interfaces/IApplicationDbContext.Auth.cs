/*
 * Adds the MFA audit log set to the data context.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Common.Interfaces;

public partial interface IApplicationDbContext
{
    DbSet<MfaAuditLog> MfaAuditLogs { get; }
}
