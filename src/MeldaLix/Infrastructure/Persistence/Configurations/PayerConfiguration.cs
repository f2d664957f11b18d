/*
 * Maps payers and plans: payers are soft-deleted through a query filter, both are indexed by
 * organization and name, and a payer's addresses, phone numbers and e-mails are deleted along with
 * it.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MeldaLix.Infrastructure.Persistence.Configurations;

public class PayerConfiguration : IEntityTypeConfiguration<Payer>
{
    public void Configure(EntityTypeBuilder<Payer> builder)
    {
        builder.HasQueryFilter(p => !p.IsDeleted);
        builder.HasIndex(p => new { p.OrganizationId, p.PayerName });
        builder.HasMany(p => p.Addresses).WithOne().HasForeignKey(a => a.PayerId).OnDelete(DeleteBehavior.Cascade);
        builder.HasMany(p => p.PhoneNumbers).WithOne().HasForeignKey(a => a.PayerId).OnDelete(DeleteBehavior.Cascade);
        builder.HasMany(p => p.Emails).WithOne().HasForeignKey(a => a.PayerId).OnDelete(DeleteBehavior.Cascade);
        // Restrict means a payer that still has plans cannot be deleted in the database until
        // those plans are removed.
        builder.HasMany(p => p.Plans).WithOne(p => p.Payer).HasForeignKey(p => p.PayerId).OnDelete(DeleteBehavior.Restrict);
    }
}

public class PlanConfiguration : IEntityTypeConfiguration<Plan>
{
    public void Configure(EntityTypeBuilder<Plan> builder)
    {
        builder.HasIndex(p => new { p.OrganizationId, p.PlanName });
    }
}
