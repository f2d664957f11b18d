using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.InsuranceArAnalysis.Common;

/// <summary>
/// The organization's payer and plan names (with aliases), each with its insurance category, and the active
/// participations with a payer as "provider NPI|payer name" (rendering or group provider) and "facility name|payer name";
/// PayerNames gives the payer's own name for each of its names and aliases.
/// </summary>
public record ArReference(Dictionary<string, PlanCategory?> Payers, Dictionary<string, PlanCategory?> Plans,
    HashSet<string> ProviderPayers, HashSet<string> FacilityPayers, Dictionary<string, string> PayerNames)
{
    public static string Key(string name) => name.Trim().ToUpperInvariant();

    public static async Task<ArReference> LoadAsync(IApplicationDbContext db, Guid orgId, CancellationToken ct)
    {
        var payers = await db.Payers.AsNoTracking().Where(p => p.OrganizationId == orgId)
            .Select(p => new { p.PayerName, Names = p.PayerName + "," + p.Aliases, Category = p.InsuranceSubCategory }).ToListAsync(ct);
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
            Pairs(providers.Select(p => (p.Owner, p.Names))), Pairs(facilities.Select(p => (p.Owner, p.Names))), ByName(payers.Select(p => (p.Names, p.PayerName))));
    }

    public static string Pair(string owner, string payer) => Key(owner) + "|" + Key(payer);

    private static HashSet<string> Pairs(IEnumerable<(string Owner, string Names)> items) =>
        items.SelectMany(i => i.Names.Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(name => Pair(i.Owner, name))).ToHashSet();

    private static Dictionary<string, T> ByName<T>(IEnumerable<(string Names, T Value)> items)
    {
        var map = new Dictionary<string, T>();
        foreach (var (names, value) in items)
            foreach (var name in names.Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                map.TryAdd(Key(name), value);
        return map;
    }

    /// <summary>The name of the payer that the line's payer name (or alias) matched, else the name as written.</summary>
    public string PayerOf(ArClaimRow row) => PayerNames.GetValueOrDefault(Key(row.Get("PayerName"))) ?? row.Get("PayerName");

    /// <summary>A line is commercial unless its plan (else its payer) is known with another category.</summary>
    public bool IsCommercial(ArClaimRow row) =>
        (Plans.GetValueOrDefault(Key(row.Get("PlanName"))) ?? Payers.GetValueOrDefault(Key(row.Get("PayerName")))) is null or PlanCategory.Commercial;
}
