namespace MeldaLix.Application.Common.Interfaces;

/// <summary>The signed-in caller as the access token names them.</summary>
public interface ICurrentUserContextService
{
    Task<CurrentUserContext?> GetCurrentUserAsync(CancellationToken cancellationToken = default);
}

public record CurrentUserContext(Guid UserId, Guid? OrganizationId, string? Email);
