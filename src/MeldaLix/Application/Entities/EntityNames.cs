/*
 * Loads an organization's entities once into a lookup by legal name, then resolves cells that list
 * legal names against that lookup. Keys are trimmed legal names compared without regard to case,
 * so "Acme " and "ACME" map to the same entry.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Entities;

/// <summary>Finds an organization's entities by legal name for the import sheets.</summary>
public static class EntityNames
{
    public static async Task<Dictionary<string, Entity>> LoadAsync(IApplicationDbContext db, Guid organizationId, CancellationToken cancellationToken)
    {
        var entities = await db.Entities.Where(e => e.OrganizationId == organizationId).ToListAsync(cancellationToken);
        // When two entities share a name after trimming and ignoring case, only the first one in
        // the loaded list is kept. Grouping first means ToDictionary never meets a duplicate key.
        return entities.GroupBy(e => e.LegalName.Trim(), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>The entities named in a ';'-separated cell; each unknown name adds an error.</summary>
    public static List<Entity> Resolve(Dictionary<string, Entity> byName, string cell, List<string> errors)
    {
        var found = new List<Entity>();
        foreach (var name in cell.Split(';', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
        {
            // A name listed twice in one cell is added only once, and the lookup ignores case
            // because of the dictionary's comparer.
            if (byName.TryGetValue(name, out var entity)) { if (!found.Contains(entity)) found.Add(entity); }
            else errors.Add($"Entity '{name}' not found.");
        }
        return found;
    }
}
