namespace MeldaLix.Domain.Entities;

/// <summary>One recorded change of a stored record (written by the DbContext on save).</summary>
public class AuditLog
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid? OrganizationId { get; set; }
    public string? UserId { get; set; }
    public string Action { get; set; } = string.Empty;
    public string EntityName { get; set; } = string.Empty;
    public string EntityId { get; set; } = string.Empty;
    public string? Changes { get; set; }
    public DateTime Timestamp { get; set; }
}
