/*
 * Adds the payer and plan sets to the shared context.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.Persistence;

public partial class ApplicationDbContext
{
    public DbSet<Payer> Payers => Set<Payer>();
    public DbSet<Plan> Plans => Set<Plan>();
}
