/*
 * Adds the four plan participation sets, covering entities, facilities, group providers and
 * rendering providers. Their shared mapping is in PlanParticipationConfiguration.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.Persistence;

public partial class ApplicationDbContext
{
    public DbSet<EntityPlanParticipation> EntityPlanParticipations => Set<EntityPlanParticipation>();
    public DbSet<FacilityPlanParticipation> FacilityPlanParticipations => Set<FacilityPlanParticipation>();
    public DbSet<GroupProviderPlanParticipation> GroupProviderPlanParticipations => Set<GroupProviderPlanParticipation>();
    public DbSet<RenderingProviderPlanParticipation> RenderingProviderPlanParticipations => Set<RenderingProviderPlanParticipation>();
}
