/*
 * Adds the code-set tables to the data context: CPT/HCPCS, ICD and NDC codes, modifiers, add-on
 * codes, and the bundling, grouping and applicability rules.
 */
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Common.Interfaces;

public partial interface IApplicationDbContext
{
    DbSet<CptHcpcsCode> CptHcpcsCodes { get; }
    DbSet<IcdCode> IcdCodes { get; }
    DbSet<NdcCode> NdcCodes { get; }
    DbSet<Modifier> Modifiers { get; }
    DbSet<AddOnCode> AddOnCodes { get; }
    DbSet<BundlingReductionRule> BundlingReductionRules { get; }
    DbSet<ProcedureGroupingRule> ProcedureGroupingRules { get; }
    DbSet<ApplicabilityRule> ApplicabilityRules { get; }
}
