/*
 * Reads the caller's user id, organization id and e-mail from the claims of the current HTTP
 * request, so one instance can answer three interfaces. GetCurrentUserAsync builds on Id and
 * GetCurrentOrganizationIdAsync. Each lookup gives null when there is no request, no principal or
 * no matching claim.
 */
using System.Security.Claims;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.AspNetCore.Http;

namespace MeldaLix.Infrastructure.Identity;

/// <summary>Reads the caller and the caller's organization from the access token's claims.</summary>
public class CurrentUser : IUser, ICurrentOrganizationIdProvider, ICurrentUserContextService
{
    public const string OrganizationIdClaim = "OrganizationId";

    private readonly IHttpContextAccessor _httpContextAccessor;

    public CurrentUser(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    public string? Id => _httpContextAccessor.HttpContext?.User?.FindFirstValue(ClaimTypes.NameIdentifier);

    public Task<Guid?> GetCurrentOrganizationIdAsync(CancellationToken cancellationToken = default)
    {
        var value = _httpContextAccessor.HttpContext?.User?.FindFirstValue(OrganizationIdClaim);
        // A missing or non-GUID claim gives null rather than an exception. The answer is already
        // known, so Task.FromResult wraps it without any real async work.
        return Task.FromResult(Guid.TryParse(value, out var id) ? id : (Guid?)null);
    }

    public async Task<CurrentUserContext?> GetCurrentUserAsync(CancellationToken cancellationToken = default)
    {
        // A caller whose NameIdentifier is not a GUID gets no context at all, even if organization
        // and e-mail claims are present.
        if (!Guid.TryParse(Id, out var userId))
            return null;
        var email = _httpContextAccessor.HttpContext?.User?.FindFirstValue(ClaimTypes.Email);
        return new CurrentUserContext(userId, await GetCurrentOrganizationIdAsync(cancellationToken), email);
    }
}
