/*
 * Adds the AR analysis sets to the shared context: recovery service fee tiers, billing lines, and
 * analysis sessions with their events.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.Persistence;

public partial class ApplicationDbContext
{
    public DbSet<RecoveryServiceFeeTier> RecoveryServiceFeeTiers => Set<RecoveryServiceFeeTier>();
    public DbSet<BillingLine> BillingLines => Set<BillingLine>();
    public DbSet<ARAnalysisSession> ARAnalysisSessions => Set<ARAnalysisSession>();
    public DbSet<ARAnalysisSessionEvent> ARAnalysisSessionEvents => Set<ARAnalysisSessionEvent>();
}
