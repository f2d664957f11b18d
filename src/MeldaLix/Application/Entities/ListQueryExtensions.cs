using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace MeldaLix.Application.Entities;

/// <summary>Search and sort of the entity-area lists by field names, case-insensitively.</summary>
public static class ListQueryExtensions
{
    /// <summary>Keeps rows where any chosen text field (searchField/searchFields; all when none known) contains the term.</summary>
    public static IQueryable<T> Search<T>(this IQueryable<T> query, string? search, string? searchField, string? searchFields,
        IReadOnlyDictionary<string, Expression<Func<T, string?>>> fields)
    {
        if (string.IsNullOrWhiteSpace(search))
            return query;
        var chosen = $"{searchField},{searchFields}".Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
            .Where(fields.ContainsKey).Select(n => fields[n]).ToList();
        if (chosen.Count == 0)
            chosen = fields.Values.ToList();

        var term = search.Trim().ToLower();
        Expression<Func<string>> termAccess = () => term; // keeps the term a SQL parameter
        var x = Expression.Parameter(typeof(T), "x");
        Expression? body = null;
        foreach (var field in chosen)
        {
            var value = ReplacingExpressionVisitor.Replace(field.Parameters[0], x, field.Body);
            var test = Expression.Call(
                Expression.Call(value, typeof(string).GetMethod(nameof(string.ToLower), Type.EmptyTypes)!),
                typeof(string).GetMethod(nameof(string.Contains), new[] { typeof(string) })!,
                termAccess.Body);
            body = body == null ? test : Expression.OrElse(body, test);
        }
        return query.Where(Expression.Lambda<Func<T, bool>>(body!, x));
    }

    /// <summary>Orders by the named key (asc unless sortOrder is desc); an unknown or missing name gives the default order.</summary>
    public static IQueryable<T> Sort<T>(this IQueryable<T> query, string? sortBy, string? sortOrder,
        IReadOnlyDictionary<string, Expression<Func<T, object?>>> keys, Expression<Func<T, object?>> defaultKey)
    {
        if (sortBy == null || !keys.TryGetValue(sortBy, out var key))
            return query.OrderByDescending(defaultKey);
        return string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase)
            ? query.OrderByDescending(key)
            : query.OrderBy(key);
    }
}
