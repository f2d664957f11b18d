/*
 * Maps the fee area: soft-deleted schedules and their lines are hidden from queries, lines and
 * custom lines are deleted with their parents, and uniqueness holds for schedule lines, entity
 * schedules and ZIP mappings.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MeldaLix.Infrastructure.Persistence.Configurations;

public class FeeScheduleConfiguration : IEntityTypeConfiguration<FeeSchedule>
{
    public void Configure(EntityTypeBuilder<FeeSchedule> builder)
    {
        builder.HasQueryFilter(s => !s.IsDeleted);
        builder.HasIndex(s => new { s.OrganizationId, s.ScheduleCode });
        // Precision 9 with scale 4 allows values up to 99999.9999.
        builder.Property(s => s.MultiplierPct).HasPrecision(9, 4);
        builder.HasMany(s => s.Lines).WithOne(l => l.FeeSchedule).HasForeignKey(l => l.FeeScheduleId).OnDelete(DeleteBehavior.Cascade);
    }
}

public class FeeScheduleLineConfiguration : IEntityTypeConfiguration<FeeScheduleLine>
{
    public void Configure(EntityTypeBuilder<FeeScheduleLine> builder)
    {
        // The filter follows the navigation, so lines of a soft-deleted schedule drop out of
        // queries along with the schedule itself.
        builder.HasQueryFilter(l => !l.FeeSchedule!.IsDeleted);
        // Allows one line per schedule, code, modifier and ZIP. A duplicate insert fails in the
        // database.
        builder.HasIndex(l => new { l.FeeScheduleId, l.CptHcpcs, l.Modifier, l.Zip }).IsUnique();
    }
}

public class EntityFeeScheduleConfiguration : IEntityTypeConfiguration<EntityFeeSchedule>
{
    public void Configure(EntityTypeBuilder<EntityFeeSchedule> builder)
    {
        // The unique EntityId allows at most one schedule per entity. Deleting the entity removes
        // the schedule and, through the next line, its custom lines.
        builder.HasIndex(s => s.EntityId).IsUnique();
        builder.HasOne(s => s.Entity).WithMany().HasForeignKey(s => s.EntityId).OnDelete(DeleteBehavior.Cascade);
        builder.HasMany(s => s.CustomLines).WithOne().HasForeignKey(l => l.EntityFeeScheduleId).OnDelete(DeleteBehavior.Cascade);
    }
}

public class ZipGeoMappingConfiguration : IEntityTypeConfiguration<ZipGeoMapping>
{
    public void Configure(EntityTypeBuilder<ZipGeoMapping> builder)
    {
        // Allows one mapping per organization, category, ZIP and year.
        builder.HasIndex(m => new { m.OrganizationId, m.FsCategory, m.Zip, m.Year }).IsUnique();
    }
}
