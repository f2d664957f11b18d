/*
 * Configures all four participation types in one class that implements the configuration interface
 * once per type, so the assembly scan applies it to each. They all share Common, and only the
 * group-provider type adds a link to a provider.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MeldaLix.Infrastructure.Persistence.Configurations;

/// <summary>
/// The four participation tables: effective dates are plain dates; a participation goes with its owner,
/// while a payer or plan in use cannot be removed.
/// </summary>
public class PlanParticipationConfiguration :
    IEntityTypeConfiguration<EntityPlanParticipation>, IEntityTypeConfiguration<FacilityPlanParticipation>,
    IEntityTypeConfiguration<GroupProviderPlanParticipation>, IEntityTypeConfiguration<RenderingProviderPlanParticipation>
{
    public void Configure(EntityTypeBuilder<EntityPlanParticipation> b) => Common(b);

    public void Configure(EntityTypeBuilder<FacilityPlanParticipation> b) => Common(b);

    /// <summary>
    /// Cascade on the provider, alongside Restrict on payer and plan, means deleting an entity
    /// provider also deletes its participations.
    /// </summary>
    public void Configure(EntityTypeBuilder<GroupProviderPlanParticipation> b) =>
        Common(b).HasOne(p => p.EntityProvider).WithMany().HasForeignKey(p => p.EntityProviderId).OnDelete(DeleteBehavior.Cascade);

    public void Configure(EntityTypeBuilder<RenderingProviderPlanParticipation> b) => Common(b);

    /// <summary>
    /// Returns the builder so an overload can chain more setup, as the group-provider overload
    /// does.
    /// </summary>
    private static EntityTypeBuilder<T> Common<T>(EntityTypeBuilder<T> b) where T : PlanParticipation
    {
        b.HasIndex(p => p.OrganizationId);
        // The date column type stores no time of day, so any time part is not kept.
        b.Property(p => p.EffectiveFrom).HasColumnType("date");
        b.Property(p => p.EffectiveTo).HasColumnType("date");
        b.HasOne(p => p.Payer).WithMany().HasForeignKey(p => p.PayerId).OnDelete(DeleteBehavior.Restrict);
        b.HasOne(p => p.Plan).WithMany().HasForeignKey(p => p.PlanId).OnDelete(DeleteBehavior.Restrict);
        return b;
    }
}
