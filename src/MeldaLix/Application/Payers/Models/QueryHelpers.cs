/*
 * Helpers that turn request and sheet text into search field sets, contains patterns, sort order
 * and enum values.
 */
using System.Linq.Expressions;

namespace MeldaLix.Application.Payers.Models;

public static class QueryHelpers
{
    /// <summary>Lower-cased field names from searchField and the comma-separated searchFields; empty means all.</summary>
    public static HashSet<string> Fields(string? searchField, string? searchFields) =>
        (searchField + "," + searchFields).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(f => f.ToLowerInvariant()).ToHashSet();

    /// <summary>
    /// Backslash, % and _ are escaped so they match literally, then the trimmed text is wrapped for
    /// a contains match: " 50%_off " becomes "%50\%\_off%".
    /// </summary>
    public static string Like(string text) =>
        "%" + text.Trim().Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%";

    public static IQueryable<T> Sort<T>(IQueryable<T> query, Expression<Func<T, object?>> key, string? sortOrder) =>
        string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase) ? query.OrderByDescending(key) : query.OrderBy(key);

    /// <summary>
    /// Blank text succeeds with a null value, so each caller decides whether the column is
    /// required. Spaces are removed and case is ignored, and IsDefined rejects a number such as
    /// "99" when no member has that value.
    /// </summary>
    public static bool TryEnum<TEnum>(string text, out TEnum? value) where TEnum : struct, Enum
    {
        value = null;
        if (text.Length == 0) return true;
        if (!Enum.TryParse<TEnum>(text.Replace(" ", ""), true, out var parsed) || !Enum.IsDefined(parsed)) return false;
        value = parsed;
        return true;
    }
}
