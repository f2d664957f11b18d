/*
 * Adds fee schedules and their lines, per-entity schedules with custom lines, and ZIP geography
 * mappings; CloneFeeSchedule reads and writes FeeSchedules.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Common.Interfaces;

public partial interface IApplicationDbContext
{
    DbSet<FeeSchedule> FeeSchedules { get; }
    DbSet<FeeScheduleLine> FeeScheduleLines { get; }
    DbSet<EntityFeeSchedule> EntityFeeSchedules { get; }
    DbSet<EntityFeeScheduleCustomLine> EntityFeeScheduleCustomLines { get; }
    DbSet<ZipGeoMapping> ZipGeoMappings { get; }
}
