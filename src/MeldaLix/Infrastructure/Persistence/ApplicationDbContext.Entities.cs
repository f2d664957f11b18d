/*
 * Adds the entity area's sets to the shared context: entities, their locations and providers, and
 * facilities.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.Persistence;

public partial class ApplicationDbContext
{
    public DbSet<Entity> Entities => Set<Entity>();
    public DbSet<EntityLocation> EntityLocations => Set<EntityLocation>();
    public DbSet<EntityProvider> EntityProviders => Set<EntityProvider>();
    public DbSet<Facility> Facilities => Set<Facility>();
}
