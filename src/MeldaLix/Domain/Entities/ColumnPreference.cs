using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

/// <summary>A user's column settings of one table, kept as JSON.</summary>
public class ColumnPreference : BaseAuditableEntity
{
    public Guid UserId { get; set; }
    public string TableKey { get; set; } = string.Empty;
    public string ColumnsJson { get; set; } = "[]";
}
