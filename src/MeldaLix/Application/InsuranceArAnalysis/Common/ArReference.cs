using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.InsuranceArAnalysis.Common;

/// <summary>The organization's payer and plan names (with aliases), each with its insurance category.</summary>
public record ArReference(Dictionary<string, PlanCategory?> Payers, Dictionary<string, PlanCategory?> Plans)
{
    public static string Key(string name) => name.Trim().ToUpperInvariant();

    public static async Task<ArReference> LoadAsync(IApplicationDbContext db, Guid orgId, CancellationToken ct)
    {
        var payers = await db.Payers.AsNoTracking().Where(p => p.OrganizationId == orgId)
            .Select(p => new { Names = p.PayerName + "," + p.Aliases, Category = p.InsuranceSubCategory }).ToListAsync(ct);
        var plans = await db.Plans.AsNoTracking().Where(p => p.OrganizationId == orgId)
            .Select(p => new { Names = p.PlanName + "," + p.Aliases, Category = p.PlanCategory }).ToListAsync(ct);
        return new ArReference(ByName(payers.Select(p => (p.Names, p.Category))), ByName(plans.Select(p => (p.Names, p.Category))));
    }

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
