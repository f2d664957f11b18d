using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using MeldaLix.Domain.Common;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.CodeSets;

/// <summary>
/// What the shared code-set handlers know of one entity, read once from its properties: the fields a client sets
/// (those it declares, plus IsActive), its required text (non-nullable strings), its unique key (its [Index]),
/// the search fields (its text) and sort keys (any property), and the DTO projection (DTO properties by name).
/// </summary>
public static class CodeSetModel<TEntity> where TEntity : CodeSetEntity
{
    public static readonly PropertyInfo[] Fields = typeof(TEntity).GetProperties()
        .Where(p => p.DeclaringType == typeof(TEntity) || p.Name == nameof(CodeSetEntity.IsActive)).ToArray();

    private static readonly HashSet<PropertyInfo> RequiredText = Fields
        .Where(p => p.PropertyType == typeof(string) && new NullabilityInfoContext().Create(p).WriteState == NullabilityState.NotNull)
        .ToHashSet();

    public static readonly PropertyInfo[] Key = typeof(TEntity).GetCustomAttribute<IndexAttribute>()!.PropertyNames
        .Where(n => n != nameof(CodeSetEntity.OrganizationId)).Select(n => typeof(TEntity).GetProperty(n)!).ToArray();

    public static readonly Dictionary<string, Expression<Func<TEntity, string?>>> SearchFields = Fields
        .Where(p => p.PropertyType == typeof(string)).ToDictionary(p => p.Name, Lambda<string?>, StringComparer.OrdinalIgnoreCase);

    public static readonly Dictionary<string, Expression<Func<TEntity, object?>>> SortKeys = typeof(TEntity).GetProperties()
        .Where(p => p.Name != nameof(CodeSetEntity.OrganizationId)).ToDictionary(p => p.Name, Lambda<object?>, StringComparer.OrdinalIgnoreCase);

    public static Expression<Func<TEntity, TDto>> Projection<TDto>() where TDto : new() => DtoMap<TDto>.Projection;

    /// <summary>Copies the fields by name; text is trimmed, blank optional text is stored as null and missing required text as "".</summary>
    public static void Apply(CodeSetFields fields, TEntity entity)
    {
        foreach (var p in Fields)
        {
            if (fields.GetType().GetProperty(p.Name) is not { } source)
                continue;
            var value = source.GetValue(fields);
            if (value is string or null && p.PropertyType == typeof(string))
                value = ((string?)value)?.Trim() is { Length: > 0 } text ? text : RequiredText.Contains(p) ? string.Empty : null;
            p.SetValue(entity, value);
        }
    }

    /// <summary>Faults shared by all sets: blank required text and unknown enum values.</summary>
    public static List<(string Field, string Message)> Check(TEntity entity)
    {
        var errors = new List<(string, string)>();
        foreach (var p in Fields)
        {
            var value = p.GetValue(entity);
            if (RequiredText.Contains(p) && string.IsNullOrEmpty((string?)value))
                errors.Add((p.Name, $"{Words(p.Name)} is required."));
            else if (value is Enum e && !Enum.IsDefined(e.GetType(), e))
                errors.Add((p.Name, $"{Words(p.Name)} is not valid."));
        }
        return errors;
    }

    /// <summary>Other rows of the entity's organization with the same key.</summary>
    public static Expression<Func<TEntity, bool>> SameKey(TEntity entity)
    {
        var x = Expression.Parameter(typeof(TEntity), "x");
        var source = Expression.Constant(entity, typeof(TEntity)); // read as query parameters
        Expression Same(string name) => Expression.Equal(Expression.Property(x, name), Expression.Property(source, name));
        var body = Key.Select(p => Same(p.Name)).Aggregate(Same(nameof(CodeSetEntity.OrganizationId)), Expression.AndAlso);
        body = Expression.AndAlso(body, Expression.Not(Same(nameof(CodeSetEntity.Id))));
        return Expression.Lambda<Func<TEntity, bool>>(body, x);
    }

    public static string KeyOf(TEntity entity) => string.Join("\u001f", Key.Select(p => p.GetValue(entity)));

    public static string Duplicate(TEntity entity) =>
        $"A record with {string.Join(" and ", Key.Select(p => $"{Words(p.Name)} '{p.GetValue(entity)}'"))} already exists.";

    /// <summary>"EffectiveStartDate" → "Effective Start Date": messages and import column headers.</summary>
    public static string Words(string name) => Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ");

    private static Expression<Func<TEntity, T>> Lambda<T>(PropertyInfo p)
    {
        var e = Expression.Parameter(typeof(TEntity), "e");
        Expression body = Expression.Property(e, p);
        return Expression.Lambda<Func<TEntity, T>>(p.PropertyType == typeof(T) ? body : Expression.Convert(body, typeof(T)), e);
    }

    private static class DtoMap<TDto> where TDto : new()
    {
        public static readonly Expression<Func<TEntity, TDto>> Projection = Build();

        private static Expression<Func<TEntity, TDto>> Build()
        {
            var e = Expression.Parameter(typeof(TEntity), "e");
            var bindings = typeof(TDto).GetProperties().Where(p => p.CanWrite)
                .Select(p => (Dto: p, Entity: typeof(TEntity).GetProperty(p.Name)))
                .Where(m => m.Entity != null)
                .Select(m => Expression.Bind(m.Dto, Expression.Property(e, m.Entity!)));
            return Expression.Lambda<Func<TEntity, TDto>>(Expression.MemberInit(Expression.New(typeof(TDto)), bindings), e);
        }
    }
}
