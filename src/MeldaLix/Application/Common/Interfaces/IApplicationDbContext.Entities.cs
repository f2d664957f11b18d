/*
 * Adds entities, their location and provider links, and facilities; DeleteEntity checks Facilities
 * before removing an entity.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Common.Interfaces;

public partial interface IApplicationDbContext
{
    DbSet<Entity> Entities { get; }
    DbSet<EntityLocation> EntityLocations { get; }
    DbSet<EntityProvider> EntityProviders { get; }
    DbSet<Facility> Facilities { get; }
}
