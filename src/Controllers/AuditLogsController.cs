/*
 * Serves read-only, paginated audit-log listings scoped to the caller's organization, with one
 * endpoint for general entries and one for MFA entries. Each action first resolves the
 * organization from the current request context and refuses with 403 when there is none. It then
 * fills in paging defaults, hands a query object to the MediatR sender and returns the handler's
 * result as the 200 body. The controller keeps no state beyond the two injected services.
 */
using MeldaLix.Api.Infrastructure;
using MeldaLix.Application.AuditLogs.Queries.GetGeneralAuditLogs;
using MeldaLix.Application.AuditLogs.Queries.GetMfaAuditLogs;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Common;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// Every action requires an authenticated caller, and each action also makes its own organization
/// check on top of that.
/// </summary>
[ApiController]
[Route("api/audit-logs")]
[Authorize]
public class AuditLogsController : ControllerBase
{
    private readonly ISender _sender;
    /// <summary>
    /// Supplies the organization id for the current request; a null result means there is no
    /// organization context and ends the request with 403.
    /// </summary>
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public AuditLogsController(ISender sender, ICurrentOrganizationIdProvider currentOrg)
    {
        _sender = sender;
        _currentOrg = currentOrg;
    }

    /// <summary>
    /// Paginated general audit logs for the current organization.
    /// </summary>
    /// <param name="search">Optional search filter.</param>
    /// <param name="action">Optional action filter.</param>
    /// <param name="pageNumber">Page number (default 1).</param>
    /// <param name="pageSize">Page size (default 10).</param>
    [HttpGet("general")]
    [ProducesResponseType(typeof(Application.Common.Models.PaginatedList<Application.AuditLogs.Queries.GetGeneralAuditLogs.GeneralAuditLogDto>), 200)]
    [ProducesResponseType(403)]
    public async Task<ActionResult<Application.Common.Models.PaginatedList<Application.AuditLogs.Queries.GetGeneralAuditLogs.GeneralAuditLogDto>>> GetGeneralLogs(
        [FromQuery] string? search,
        [FromQuery] string? action,
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        CancellationToken cancellationToken)
    {
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        if (orgId == null)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");

        // Defaults apply only to missing values, so a supplied pageNumber of 0 or -3 reaches the
        // query unchanged. For example, ?pageSize=25 with no pageNumber becomes page 1 with size
        // 25.
        var page = pageNumber ?? 1;
        var size = pageSize ?? 10;
        // The organization id comes from the request context and never from the query string, so
        // the listing is always limited to that organization.
        var query = new GetGeneralAuditLogsQuery(orgId.Value, search, action, page, size);
        var result = await _sender.Send(query, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Paginated MFA audit logs for the current organization.
    /// </summary>
    /// <param name="search">Optional search filter.</param>
    /// <param name="pageNumber">Page number (default 1).</param>
    /// <param name="pageSize">Page size (default 10).</param>
    [HttpGet("mfa")]
    [ProducesResponseType(typeof(Application.Common.Models.PaginatedList<Application.AuditLogs.Queries.GetMfaAuditLogs.MfaAuditLogListItemDto>), 200)]
    [ProducesResponseType(403)]
    public async Task<ActionResult<Application.Common.Models.PaginatedList<Application.AuditLogs.Queries.GetMfaAuditLogs.MfaAuditLogListItemDto>>> GetMfaLogs(
        [FromQuery] string? search,
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        CancellationToken cancellationToken)
    {
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        if (orgId == null)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");

        // Uses the same defaults as the general listing, applied inline; this listing takes no
        // action filter.
        var query = new GetMfaAuditLogsQuery(
            orgId.Value,
            search,
            pageNumber ?? 1,
            pageSize ?? 10);
        var result = await _sender.Send(query, cancellationToken);
        return Ok(result);
    }
}
