using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

/// <summary>An application module that permissions and user access name; seeded with the model.</summary>
public class Module : BaseAuditableEntity
{
    /// <summary>Numeric id used by the legacy module-removal route.</summary>
    public int Number { get; set; }
    public string Name { get; set; } = string.Empty;
}
