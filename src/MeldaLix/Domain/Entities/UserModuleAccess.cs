namespace MeldaLix.Domain.Entities;

/// <summary>A module a user may open.</summary>
public class UserModuleAccess
{
    public Guid UserId { get; set; }
    public Guid ModuleId { get; set; }
    public Module? Module { get; set; }
}
