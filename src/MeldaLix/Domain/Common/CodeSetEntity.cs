namespace MeldaLix.Domain.Common;

/// <summary>A row of an organization's code set or billing rule table; its unique [Index] names its key.</summary>
public abstract class CodeSetEntity : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public bool IsActive { get; set; } = true;
}
