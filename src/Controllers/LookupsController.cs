/*
 * Serves read-only dropdown data as HTTP GET endpoints under api/Lookups, and the class-level
 * Authorize attribute puts every action behind authentication. Each action builds one MediatR
 * query, passes it and the request's cancellation token to the injected ISender, and returns the
 * handler's result with 200 OK. The roles, entities, payers and plans actions first pass their
 * OrganizationId through the ResolveOrganizationIdAsync extension, using the injected organization
 * provider, and hand the resolved value to the query. The organizations action pages its results,
 * entity-providers filters by entity, and all the others take no input.
 */
using MeldaLix.Api.Infrastructure;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Lookups.Queries.GetRolesLookup;
using MeldaLix.Application.Lookups.Queries.GetModulesLookup;
using MeldaLix.Application.Lookups.Queries.GetVisibilityLevelsLookup;
using MeldaLix.Application.Lookups.Queries.GetUserStatusesLookup;
using MeldaLix.Application.Organizations.Queries.GetOrganizations;
using MeldaLix.Application.Lookups.Queries.GetEntitiesLookup;
using MeldaLix.Application.Lookups.Queries.GetProvidersLookup;
using MeldaLix.Application.Lookups.Queries.GetPayersLookup;
using MeldaLix.Application.Lookups.Queries.GetPlansLookup;
using MeldaLix.Application.Lookups.Queries.GetPayerEntityTypesLookup;
using MeldaLix.Application.Lookups.Queries.GetPlanCategoriesLookup;
using MeldaLix.Application.Lookups.Queries.GetPlanTypesLookup;
using MeldaLix.Application.Lookups.Queries.GetPlanProductsLookup;
using MeldaLix.Application.Lookups.Queries.GetPlanFundingLookup;
using MeldaLix.Application.Lookups.Queries.GetNsaCategoriesLookup;
using MeldaLix.Application.Lookups.Queries.GetEntityProvidersLookup;
using MeldaLix.Application.Lookups.Queries.GetParticipationStatusesLookup;
using MeldaLix.Application.Lookups.Queries.GetParticipationSourcesLookup;
using MeldaLix.Application.Lookups.Queries.GetArAnalysisSessionStatusesLookup;
using MeldaLix.Application.Lookups.Queries.GetEntityTypesLookup;
using MeldaLix.Application.Lookups.Queries.GetSpecialtiesLookup;
using MeldaLix.Application.Lookups.Queries.GetProviderCredentialsLookup;
using MeldaLix.Application.Lookups.Queries.GetLocationTypesLookup;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// Lookups are dropdown sources.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class LookupsController : ControllerBase
{
    /// <summary>
    /// The only way any action reaches the application layer: each query goes through Send, and
    /// exceptions from a handler are not caught here, so they propagate out of the action.
    /// </summary>
    private readonly ISender _sender;
    /// <summary>
    /// The controller never reads this itself; it is only handed to ResolveOrganizationIdAsync in
    /// the four organization-scoped actions.
    /// </summary>
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    /// <summary>
    /// Both dependencies come from dependency injection and are stored without null checks.
    /// </summary>
    public LookupsController(ISender sender, ICurrentOrganizationIdProvider currentOrg)
    {
        _sender = sender;
        _currentOrg = currentOrg;
    }

    /// <summary>
    /// Query binding is case-insensitive, so both organizationId and OrganizationId in the query
    /// string fill the PascalCase parameter.
    /// </summary>
    [HttpGet("roles")]
    [ProducesResponseType(typeof(List<LookupDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<LookupDto>>> GetRoles(
        [FromQuery] Guid? OrganizationId,
        CancellationToken cancellationToken)
    {
        // Overwriting the parameter means the query below gets the resolved id, not the raw
        // query-string value. The resolution is awaited before the query is built, so the query
        // never sees an unresolved id.
        OrganizationId = await this.ResolveOrganizationIdAsync(_currentOrg, OrganizationId, cancellationToken);
        var result = await _sender.Send(new GetRolesLookupQuery(OrganizationId), cancellationToken);
        // Whatever list the handler returns goes back unchanged; no mapping or filtering happens
        // in the controller.
        return Ok(result);
    }

    /// <summary>
    /// Takes no organization or filter, so this action sends the same query for every caller.
    /// </summary>
    [HttpGet("modules")]
    [ProducesResponseType(typeof(List<ModuleLookupDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<ModuleLookupDto>>> GetModules(
        CancellationToken cancellationToken)
    {
        // The query is built with no arguments, so any scoping by caller is left to its handler.
        var result = await _sender.Send(new GetModulesLookupQuery(), cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// This endpoint and the later parameterless ones that return ValueLabelDto all share one
    /// shape: build an empty query, send it and return the list.
    /// </summary>
    [HttpGet("visibility-levels")]
    [ProducesResponseType(typeof(List<ValueLabelDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<ValueLabelDto>>> GetVisibilityLevels(CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetVisibilityLevelsLookupQuery(), cancellationToken);
        return Ok(result);
    }

    [HttpGet("user-statuses")]
    [ProducesResponseType(typeof(List<ValueLabelDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<ValueLabelDto>>> GetUserStatuses(CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetUserStatusesLookupQuery(), cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// The route segment is capitalized unlike the others, but default ASP.NET Core routing ignores
    /// case. This endpoint does no organization resolution and returns a paginated list rather than
    /// a plain list.
    /// </summary>
    [HttpGet("Organizations")]
    [ProducesResponseType(typeof(PaginatedList<OrganizationDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<PaginatedList<OrganizationDto>>> GetOrganizations(
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        CancellationToken cancellationToken)
    {
        // Missing paging values are filled in here: a request with no query string sends page 1 of
        // size 100, and ?pageSize=25 sends page 1 of size 25. Only absent values are replaced, so
        // pageNumber=0 or a negative size reaches the query as given.
        var result = await _sender.Send(new GetOrganizationsQuery(
            pageNumber.GetValueOrDefault(1),
            pageSize.GetValueOrDefault(100)), cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Entity lookups are scoped to one organization.
    /// When omitted, falls back to the current organization, so callers that are already
    /// org-scoped don't have to pass it on every call.
    /// </summary>
    [HttpGet("entities")]
    [ProducesResponseType(typeof(List<EntityLookupDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<EntityLookupDto>>> GetEntities(
        [FromQuery] Guid? OrganizationId,
        CancellationToken cancellationToken)
    {
        OrganizationId = await this.ResolveOrganizationIdAsync(_currentOrg, OrganizationId, cancellationToken);
        var result = await _sender.Send(new GetEntitiesLookupQuery(OrganizationId), cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Scoped like entities and roles: the organization id is resolved before the query is sent.
    /// </summary>
    [HttpGet("payers")]
    [ProducesResponseType(typeof(List<PayerLookupDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<PayerLookupDto>>> GetPayers(
        [FromQuery] Guid? OrganizationId,
        CancellationToken cancellationToken)
    {
        OrganizationId = await this.ResolveOrganizationIdAsync(_currentOrg, OrganizationId, cancellationToken);
        var result = await _sender.Send(new GetPayersLookupQuery(OrganizationId), cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Takes two independent filters, and only the organization one goes through resolution.
    /// </summary>
    [HttpGet("plans")]
    [ProducesResponseType(typeof(List<PlanLookupDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<PlanLookupDto>>> GetPlans(
        [FromQuery] Guid? payerId,
        [FromQuery] Guid? OrganizationId,
        CancellationToken cancellationToken)
    {
        // payerId is forwarded exactly as bound, including null when the caller omits it.
        // OrganizationId is replaced by the resolved value first.
        OrganizationId = await this.ResolveOrganizationIdAsync(_currentOrg, OrganizationId, cancellationToken);
        var result = await _sender.Send(new GetPlansLookupQuery(payerId, OrganizationId), cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Parameterless list. The query type alone selects which set of value/label pairs comes back.
    /// </summary>
    [HttpGet("payer-entity-types")]
    [ProducesResponseType(typeof(List<ValueLabelDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<ValueLabelDto>>> GetPayerEntityTypes(CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetPayerEntityTypesLookupQuery(), cancellationToken);
        return Ok(result);
    }

    [HttpGet("plan-categories")]
    [ProducesResponseType(typeof(List<ValueLabelDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<ValueLabelDto>>> GetPlanCategories(CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetPlanCategoriesLookupQuery(), cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Same pattern as plan-categories: no inputs, no organization resolution.
    /// </summary>
    [HttpGet("plan-types")]
    [ProducesResponseType(typeof(List<ValueLabelDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<ValueLabelDto>>> GetPlanTypes(CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetPlanTypesLookupQuery(), cancellationToken);
        return Ok(result);
    }

    [HttpGet("plan-products")]
    [ProducesResponseType(typeof(List<ValueLabelDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<ValueLabelDto>>> GetPlanProducts(CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetPlanProductsLookupQuery(), cancellationToken);
        return Ok(result);
    }

    [HttpGet("plan-funding")]
    [ProducesResponseType(typeof(List<ValueLabelDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<ValueLabelDto>>> GetPlanFunding(CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetPlanFundingLookupQuery(), cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Parameterless. The cancellation token is the only thing passed besides the empty query.
    /// </summary>
    [HttpGet("nsa-categories")]
    [ProducesResponseType(typeof(List<ValueLabelDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<ValueLabelDto>>> GetNsaCategories(CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetNsaCategoriesLookupQuery(), cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Filtered by entity rather than by organization, and no resolution step runs here.
    /// </summary>
    [HttpGet("entity-providers")]
    [ProducesResponseType(typeof(List<EntityProviderLookupDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<EntityProviderLookupDto>>> GetEntityProviders(
        [FromQuery] Guid? entityId,
        CancellationToken cancellationToken)
    {
        // entityId goes straight into the query, so an omitted value arrives at the handler as
        // null.
        var result = await _sender.Send(new GetEntityProvidersLookupQuery(entityId), cancellationToken);
        return Ok(result);
    }

    [HttpGet("participation-statuses")]
    [ProducesResponseType(typeof(List<ValueLabelDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<ValueLabelDto>>> GetParticipationStatuses(CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetParticipationStatusesLookupQuery(), cancellationToken);
        return Ok(result);
    }

    [HttpGet("participation-sources")]
    [ProducesResponseType(typeof(List<ValueLabelDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<ValueLabelDto>>> GetParticipationSources(CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetParticipationSourcesLookupQuery(), cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Same parameterless pattern. The route name is kebab-case while the query type name is Pascal
    /// case.
    /// </summary>
    [HttpGet("ar-analysis-session-statuses")]
    [ProducesResponseType(typeof(List<ValueLabelDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<ValueLabelDto>>> GetArAnalysisSessionStatuses(CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetArAnalysisSessionStatusesLookupQuery(), cancellationToken);
        return Ok(result);
    }

    [HttpGet("entity-types")]
    [ProducesResponseType(typeof(List<ValueLabelDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<ValueLabelDto>>> GetEntityTypes(CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetEntityTypesLookupQuery(), cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// No organization parameter, so any narrowing of the result is left to the query's handler.
    /// </summary>
    [HttpGet("specialties")]
    [ProducesResponseType(typeof(List<ValueLabelDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<ValueLabelDto>>> GetSpecialties(CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetSpecialtiesLookupQuery(), cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Unlike the other parameterless lookups it declares its own DTO type instead of
    /// ValueLabelDto, so clients see a different response shape.
    /// </summary>
    [HttpGet("provider-credentials")]
    [ProducesResponseType(typeof(List<ProviderCredentialLookupDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<ProviderCredentialLookupDto>>> GetProviderCredentials(
        CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetProviderCredentialsLookupQuery(), cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// The last parameterless lookup follows the same send-and-return pattern as the rest.
    /// </summary>
    [HttpGet("location-types")]
    [ProducesResponseType(typeof(List<ValueLabelDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<ValueLabelDto>>> GetLocationTypes(CancellationToken cancellationToken)
    {
        // The request's cancellation token is forwarded so an aborted request can stop the query.
        var result = await _sender.Send(new GetLocationTypesLookupQuery(), cancellationToken);
        return Ok(result);
    }
}
