/*
 * Brings a tracked user's module access rows in line with a requested set of module ids, but only
 * when every id names a stored module. Nothing here saves the changes.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Users;

public static class UserModules
{
    /// <summary>Replaces the user's module access; false when an id names no module.</summary>
    public static async Task<bool> ReplaceAsync(IApplicationDbContext context, User user, List<Guid>? moduleIds, CancellationToken ct)
    {
        var ids = (moduleIds ?? new()).Distinct().ToList();
        // Duplicates are removed first, so the count compares like with like. With 3 ids and 2
        // matching modules, the method returns false before the user is touched.
        if (await context.Modules.CountAsync(m => ids.Contains(m.Id), ct) != ids.Count)
            return false;
        user.ModuleAccess.RemoveAll(a => !ids.Contains(a.ModuleId));
        // Adds rows only for ids not already held, so kept rows stay as they are.
        user.ModuleAccess.AddRange(ids.Where(id => user.ModuleAccess.All(a => a.ModuleId != id))
            .Select(id => new UserModuleAccess { UserId = user.Id, ModuleId = id }));
        return true;
    }
}
