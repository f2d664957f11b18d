using System.Linq.Expressions;
using MeldaLix.Application.Entities;
using MeldaLix.Domain.Common;

namespace MeldaLix.Application.CodeSets;

/// <summary>Small filters for the code-set lists.</summary>
public static class CodeSetQueryExtensions
{
    public static IQueryable<T> When<T>(this IQueryable<T> query, bool condition, Expression<Func<T, bool>> predicate) =>
        condition ? query.Where(predicate) : query;

    /// <summary>Rows whose field contains the text, case-insensitively; no text, no filter.</summary>
    public static IQueryable<T> Like<T>(this IQueryable<T> query, string? text, Expression<Func<T, string?>> field) =>
        query.Search(text, null, null, new Dictionary<string, Expression<Func<T, string?>>> { [string.Empty] = field });

    /// <summary>Created-by text and created-date range; a date without time includes its whole (UTC) day.</summary>
    public static IQueryable<T> Created<T>(this IQueryable<T> query, string? by, DateTime? from, DateTime? to) where T : BaseAuditableEntity
    {
        var start = from.HasValue ? Utc(from.Value) : (DateTime?)null;
        var end = to.HasValue ? CreatedEnd(to.Value) : (DateTime?)null;
        return query.Like(by, e => e.CreatedBy).When(start.HasValue, e => e.CreatedAt >= start).When(end.HasValue, e => e.CreatedAt < end);
    }

    /// <summary>The (exclusive) end of a created-to filter: a date without time includes its whole (UTC) day.</summary>
    public static DateTime CreatedEnd(DateTime to) => Utc(to.TimeOfDay == TimeSpan.Zero ? to.AddDays(1) : to.AddTicks(1));

    /// <summary>The day of a date filter (DateTime in the query string, DateOnly in the table).</summary>
    public static DateOnly Day(DateTime? value) => DateOnly.FromDateTime(value!.Value);

    private static DateTime Utc(DateTime value) =>
        value.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(value, DateTimeKind.Utc) : value.ToUniversalTime();
}
