namespace MeldaLix.Domain.Common;

/// <summary>Key and audit stamps shared by the stored records; the DbContext fills the stamps on save.</summary>
public abstract class BaseAuditableEntity
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public DateTime CreatedAt { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public string? UpdatedBy { get; set; }
}
