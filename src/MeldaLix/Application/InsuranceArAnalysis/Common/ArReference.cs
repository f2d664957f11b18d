using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.InsuranceArAnalysis.Common;

/// <summary>
/// The organization's payer and plan names (with aliases), each with its insurance category, and the active
/// participations with a payer as "provider NPI|payer name" (rendering or group provider) and "facility name|payer name".
/// </summary>
public record ArReference(Dictionary<string, PlanCategory?> Payers, Dictionary<string, PlanCategory?> Plans,
    HashSet<string> ProviderPayers, HashSet<string> FacilityPayers)
{
    public static string Key(string name) => name.Trim().ToUpperInvariant();

    public static async Task<ArReference> LoadAsync(IApplicationDbContext db, Guid orgId, CancellationToken ct)
    {
        var payers = await db.Payers.AsNoTracking().Where(p => p.OrganizationId == orgId)
            .Select(p => new { Names = p.PayerName + "," + p.Aliases, Category = p.InsuranceSubCategory }).ToListAsync(ct);
        var plans = await db.Plans.AsNoTracking().Where(p => p.OrganizationId == orgId)
            .Select(p => new { Names = p.PlanName + "," + p.Aliases, Category = p.PlanCategory }).ToListAsync(ct);
        var providers = await db.RenderingProviderPlanParticipations.AsNoTracking()
            .Where(p => p.OrganizationId == orgId && p.IsActive && p.Payer != null)
            .Select(p => new { Owner = p.EntityProvider!.Npi, Names = p.Payer!.PayerName + "," + p.Payer.Aliases })
            .Concat(db.GroupProviderPlanParticipations.AsNoTracking()
                .Where(p => p.OrganizationId == orgId && p.IsActive && p.EntityProvider != null && p.Payer != null)
                .Select(p => new { Owner = p.EntityProvider!.Npi, Names = p.Payer!.PayerName + "," + p.Payer.Aliases }))
            .ToListAsync(ct);
        var facilities = await db.FacilityPlanParticipations.AsNoTracking()
            .Where(p => p.OrganizationId == orgId && p.IsActive && p.Payer != null)
            .Select(p => new { Owner = p.Facility!.Name, Names = p.Payer!.PayerName + "," + p.Payer.Aliases }).ToListAsync(ct);
        return new ArReference(ByName(payers.Select(p => (p.Names, p.Category))), ByName(plans.Select(p => (p.Names, p.Category))),
            Pairs(providers.Select(p => (p.Owner, p.Names))), Pairs(facilities.Select(p => (p.Owner, p.Names))));
    }

    public static string Pair(string owner, string payer) => Key(owner) + "|" + Key(payer);

    private static HashSet<string> Pairs(IEnumerable<(string Owner, string Names)> items) =>
        items.SelectMany(i => i.Names.Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(name => Pair(i.Owner, name))).ToHashSet();

    private static Dictionary<string, PlanCategory?> ByName(IEnumerable<(string Names, PlanCategory? Category)> items)
    {
        var map = new Dictionary<string, PlanCategory?>();
        foreach (var (names, category) in items)
            foreach (var name in names.Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                map.TryAdd(Key(name), category);
        return map;
    }

    /// <summary>A line is commercial unless its plan (else its payer) is known with another category.</summary>
    public bool IsCommercial(ArClaimRow row) =>
        (Plans.GetValueOrDefault(Key(row.Get("PlanName"))) ?? Payers.GetValueOrDefault(Key(row.Get("PayerName")))) is null or PlanCategory.Commercial;
}
