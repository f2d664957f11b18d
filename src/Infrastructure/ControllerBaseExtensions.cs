/*
 * Controller helpers: one stores a per-request success message in HttpContext.Items, where
 * ApiResponseEnvelopeFilter reads it when wrapping the body; the other resolves an organization
 * id.
 */
using MeldaLix.Application.Common.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Infrastructure;

public static class ControllerBaseExtensions
{
    public static void SetSuccessMessage(this ControllerBase controller, string message)
    {
        controller.HttpContext.Items[ApiResponseEnvelopeFilter.MessageKey] = message;
    }

    public static async Task<Guid?> ResolveOrganizationIdAsync(this ControllerBase controller, ICurrentOrganizationIdProvider provider, Guid? organizationId, CancellationToken cancellationToken)
    {
        // The provider is awaited only when the caller passed null.
        return organizationId ?? await provider.GetCurrentOrganizationIdAsync(cancellationToken);
    }
}
