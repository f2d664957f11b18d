/*
 * Adds the fee area's sets: fee schedules and their lines, each entity's own schedule with its
 * custom lines, and ZIP-to-geography mappings.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.Persistence;

public partial class ApplicationDbContext
{
    public DbSet<FeeSchedule> FeeSchedules => Set<FeeSchedule>();
    public DbSet<FeeScheduleLine> FeeScheduleLines => Set<FeeScheduleLine>();
    public DbSet<EntityFeeSchedule> EntityFeeSchedules => Set<EntityFeeSchedule>();
    public DbSet<EntityFeeScheduleCustomLine> EntityFeeScheduleCustomLines => Set<EntityFeeScheduleCustomLine>();
    public DbSet<ZipGeoMapping> ZipGeoMappings => Set<ZipGeoMapping>();
}
