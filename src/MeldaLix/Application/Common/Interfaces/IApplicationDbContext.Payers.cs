/*
 * Adds the payer and plan sets to the data context.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Common.Interfaces;

public partial interface IApplicationDbContext
{
    /// <summary>
    /// Each plan set sits beside its payers here.
    /// </summary>
    DbSet<Payer> Payers { get; }
    DbSet<Plan> Plans { get; }
}
