/*
 * Serves one authenticated GET endpoint that reads an account id, a date range and paging values
 * from the query string, wraps them in a GetBillingReviewQuery and sends it through MediatR.
 * Whatever the handler returns goes back unchanged as a 200 response, so the controller itself
 * does no filtering, paging or status work.
 */
using MeldaLix.Application.BillingProjection.Common;
using MeldaLix.Application.BillingReview.Queries.GetBillingReview;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;


namespace MeldaLix.Api.Controllers;

/// <summary>
/// API controller for the billing review screen.
///
/// Endpoints:
///   GET  api/BillingReview           — paginated billing lines (with status)
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class BillingReviewController : ControllerBase
{
    private readonly IMediator                mediator;
    private readonly IExecutionContextAccessor accessor;

    public BillingReviewController(IMediator mediator, IExecutionContextAccessor accessor)
    {
        this.mediator = mediator;
        this.accessor = accessor;
    }

    /// <summary>
    /// Examines the billing history to identify written-off services.
    /// </summary>
    /// <param name="patientAccountHeaderId">Patient account to fetch billing review information for.</param>
    /// <param name="fromDate">Start of billing window.</param>
    /// <param name="toDate">End of billing window.</param>
    /// <param name="page">Page number (default 1).</param>
    /// <param name="pageSize">Records per page (default 20).</param>
    /// <param name="cancellationToken">Used to cancel processing if the request is aborted.</param>
    [HttpGet]
    [ProducesResponseType(typeof(PagedBillingReviewResult), StatusCodes.Status200OK)]
    public async Task<IActionResult> Get(
        [FromQuery] int       patientAccountHeaderId,
        [FromQuery] DateOnly  fromDate,
        [FromQuery] DateOnly  toDate,
        [FromQuery] int       page     = 1,
        [FromQuery] int       pageSize = 20,
        CancellationToken cancellationToken=default)
    {
        // Values go in by position, so their order must match the query's constructor; a call such
        // as ?patientAccountHeaderId=7&fromDate=...&toDate=... leaves out paging and so sends page
        // 1 with pageSize 20.
        var query = new GetBillingReviewQuery(
            patientAccountHeaderId, fromDate, toDate, page, pageSize);

        // The request's cancellation token is passed on so the handler can see a client disconnect
        // and stop its work partway through.
        var result = await mediator.Send(query, cancellationToken);
        return Ok(result);
    }
}
