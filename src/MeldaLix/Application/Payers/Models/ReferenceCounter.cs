using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace MeldaLix.Application.Payers.Models;

/// <summary>Tells whether a record is in use: counts rows of any mapped table whose foreign key points at it.</summary>
public static class ReferenceCounter
{
    public static async Task<int> CountAsync<T>(IApplicationDbContext context, Guid id, CancellationToken cancellationToken, params Type[] ignored)
    {
        var db = (DbContext)context;
        var total = 0;
        foreach (var fk in db.Model.FindEntityType(typeof(T))!.GetReferencingForeignKeys())
        {
            var owner = fk.DeclaringEntityType;
            var table = owner.GetTableName();
            if (table is null || fk.Properties.Count != 1 || ignored.Contains(owner.ClrType))
                continue;
            var column = fk.Properties[0].GetColumnName(StoreObjectIdentifier.Table(table, owner.GetSchema()));
            var schema = owner.GetSchema() is { } s ? $"\"{s}\"." : string.Empty;
            // Names come from the model; the id is a parameter.
            var sql = "SELECT COUNT(*)::int AS \"Value\" FROM " + schema + "\"" + table + "\" WHERE \"" + column + "\" = {0}";
            total += await db.Database.SqlQueryRaw<int>(sql, id).SingleAsync(cancellationToken);
        }
        return total;
    }
}
