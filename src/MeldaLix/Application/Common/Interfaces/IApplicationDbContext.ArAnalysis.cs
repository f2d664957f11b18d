/*
 * Adds the AR analysis sets to the data context: recovery service fee tiers, billing lines, and
 * analysis sessions with their events.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Common.Interfaces;

public partial interface IApplicationDbContext
{
    DbSet<RecoveryServiceFeeTier> RecoveryServiceFeeTiers { get; }
    DbSet<BillingLine> BillingLines { get; }
    DbSet<ARAnalysisSession> ARAnalysisSessions { get; }
    DbSet<ARAnalysisSessionEvent> ARAnalysisSessionEvents { get; }
}
