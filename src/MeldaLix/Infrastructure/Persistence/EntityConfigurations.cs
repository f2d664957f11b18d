/*
 * Maps entities: they are indexed by organization, joined many-to-many to locations and providers
 * through named link tables, and linked to facilities with Restrict, so an entity that still has
 * facilities cannot be deleted.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MeldaLix.Infrastructure.Persistence;

/// <summary>Entity links: locations and providers are shared among entities; a facility belongs to one.</summary>
public class EntityConfiguration : IEntityTypeConfiguration<Entity>
{
    public void Configure(EntityTypeBuilder<Entity> builder)
    {
        builder.HasIndex(e => e.OrganizationId);
        builder.HasMany(e => e.Locations).WithMany(l => l.Entities).UsingEntity("EntityLocationLinks");
        builder.HasMany(e => e.Providers).WithMany(p => p.Entities).UsingEntity("EntityProviderLinks");
        builder.HasMany(e => e.Facilities).WithOne(f => f.Entity).HasForeignKey(f => f.EntityId).OnDelete(DeleteBehavior.Restrict);
    }
}
