using System.Globalization;
using System.Reflection;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Settings;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Domain.Common;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.CodeSets;

/// <summary>
/// Imports a code-set sheet: one column per field of the create command (its words, e.g. "Short Description"; IsActive last),
/// each row checked as a create would be and against the keys already stored or earlier in the sheet; all rows are saved or none.
/// Blank cells keep the command's default; Yes/No, enum names or numbers, dates and decimals are read as text.
/// </summary>
public abstract class CodeSetImporter<TEntity, TFields>(IApplicationDbContext db, SettingsImportType type) : ISettingsImporter
    where TEntity : CodeSetEntity, new() where TFields : CodeSetFields, new()
{
    private static readonly PropertyInfo[] FieldProperties = typeof(TFields).GetProperties()
        .Where(p => p.CanWrite && CodeSetModel<TEntity>.Fields.Any(f => f.Name == p.Name))
        .OrderBy(p => p.Name == nameof(CodeSetFields.IsActive)).ToArray();

    public SettingsImportType Type => type;

    public IReadOnlyList<string> Columns { get; } = FieldProperties.Select(p => CodeSetModel<TEntity>.Words(p.Name)).ToArray();

    public async Task<BulkImportResult> ImportAsync(Guid organizationId, IReadOnlyList<ImportRow> rows, CancellationToken cancellationToken)
    {
        var table = ((DbContext)db).Set<TEntity>();
        var keys = (await table.Where(e => e.OrganizationId == organizationId).ToListAsync(cancellationToken))
            .Select(CodeSetModel<TEntity>.KeyOf).ToHashSet();
        var result = new BulkImportResult();
        var entities = new List<TEntity>();
        foreach (var row in rows)
        {
            var (entity, errors) = Read(row);
            entity.OrganizationId = organizationId;
            if (CodeSetModel<TEntity>.Key.All(p => p.GetValue(entity) is not (null or "")) && !keys.Add(CodeSetModel<TEntity>.KeyOf(entity)))
                errors.Add(CodeSetModel<TEntity>.Duplicate(entity));
            if (errors.Count > 0)
                result.Errors.Add($"Row {row.RowNumber}: {string.Join("; ", errors.Select(e => e.TrimEnd('.')))}.");
            entities.Add(entity);
        }
        if (result.Errors.Count > 0)
            return result;
        table.AddRange(entities);
        await db.SaveChangesAsync(cancellationToken);
        return new BulkImportResult { Success = true, RowsImported = entities.Count };
    }

    /// <summary>The row as an entity, with the faults of its cells and of its fields.</summary>
    private static (TEntity Entity, List<string> Errors) Read(ImportRow row)
    {
        var fields = new TFields();
        var errors = new List<string>();
        foreach (var p in FieldProperties)
        {
            var column = CodeSetModel<TEntity>.Words(p.Name);
            var cell = row.Get(column);
            if (cell.Length == 0)
                continue;
            if (Parse(cell, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType) is { } value)
                p.SetValue(fields, value);
            else
                errors.Add($"{column} '{cell}' is not valid.");
        }
        var entity = new TEntity();
        CodeSetModel<TEntity>.Apply(fields, entity);
        errors.AddRange(CodeSetModel<TEntity>.Check(entity).Concat(fields.Rules()).Select(e => e.Message));
        return (entity, errors);
    }

    private static object? Parse(string cell, Type type)
    {
        var c = CultureInfo.InvariantCulture;
        if (type == typeof(string)) return cell;
        if (type.IsEnum) return Enum.TryParse(type, cell.Replace(" ", string.Empty), true, out var e) && Enum.IsDefined(type, e!) ? e : null;
        if (type == typeof(bool))
            return cell.ToLowerInvariant() switch { "yes" or "y" or "true" or "1" => true, "no" or "n" or "false" or "0" => false, _ => null };
        if (type == typeof(decimal)) return decimal.TryParse(cell.TrimEnd('%'), NumberStyles.Number, c, out var d) ? d : null;
        if (type == typeof(DateOnly))
            return DateOnly.TryParse(cell, c, out var day) ? day : DateTime.TryParse(cell, c, out var time) ? DateOnly.FromDateTime(time) : null;
        return null;
    }
}
