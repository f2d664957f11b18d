/*
 * Adds the code-set reference tables to the shared context: CPT/HCPCS, ICD and NDC codes,
 * modifiers and add-on codes, along with the bundling-reduction, procedure-grouping and
 * applicability rule sets.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.Persistence;

public partial class ApplicationDbContext
{
    public DbSet<CptHcpcsCode> CptHcpcsCodes => Set<CptHcpcsCode>();
    public DbSet<IcdCode> IcdCodes => Set<IcdCode>();
    public DbSet<NdcCode> NdcCodes => Set<NdcCode>();
    public DbSet<Modifier> Modifiers => Set<Modifier>();
    public DbSet<AddOnCode> AddOnCodes => Set<AddOnCode>();
    public DbSet<BundlingReductionRule> BundlingReductionRules => Set<BundlingReductionRule>();
    public DbSet<ProcedureGroupingRule> ProcedureGroupingRules => Set<ProcedureGroupingRule>();
    public DbSet<ApplicabilityRule> ApplicabilityRules => Set<ApplicabilityRule>();
}
