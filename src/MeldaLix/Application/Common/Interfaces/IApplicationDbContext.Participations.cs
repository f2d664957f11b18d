/*
 * Adds the plan participation sets to the data context, one per participant kind: entity,
 * facility, group provider and rendering provider.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Common.Interfaces;

public partial interface IApplicationDbContext
{
    DbSet<EntityPlanParticipation> EntityPlanParticipations { get; }
    DbSet<FacilityPlanParticipation> FacilityPlanParticipations { get; }
    DbSet<GroupProviderPlanParticipation> GroupProviderPlanParticipations { get; }
    DbSet<RenderingProviderPlanParticipation> RenderingProviderPlanParticipations { get; }
}
