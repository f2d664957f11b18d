/*
 * Exposes provider-group plan-participation records over HTTP. Each action turns its route, query
 * or body input into a MediatR request and returns whatever `Sender.Send` yields; the handlers
 * that match each request type do the actual work. The controller holds no state, and its actions
 * are independent of each other. The `Update` action is the only one that rebuilds its input,
 * joining the route id with a separate body record.
 */
using MeldaLix.Api.Common;
using MeldaLix.Application.Features.GroupProviderPlanParticipations.Commands.CreateGroupProviderPlanParticipation;
using MeldaLix.Application.Features.GroupProviderPlanParticipations.Commands.DeleteGroupProviderPlanParticipation;
using MeldaLix.Application.Features.GroupProviderPlanParticipations.Commands.UpdateGroupProviderPlanParticipation;
using MeldaLix.Application.Features.GroupProviderPlanParticipations.Queries.GetGroupPlanParticipations;
using MeldaLix.Application.Features.GroupProviderPlanParticipations.Queries.GetGroupPractices;
using MeldaLix.Application.Features.GroupProviderPlanParticipations.Queries.GetGroupProviderPlanParticipationList;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MeldaLix.Api.Controllers
{
    /// <summary>
    /// The `ProducesResponseType` attributes below only document possible responses for API
    /// descriptions; nothing in this class produces the 400, 404 or 409 statuses.
    /// </summary>
    [ApiController]
    [Route("api/group-provider-plan-participations")]
    [Produces("application/json")]
    [Microsoft.AspNetCore.Authorization.Authorize]
    public sealed class GroupProviderPlanParticipationController : ApiControllerBase
    {
        /// <summary>
        /// The body binds straight to the command and is sent unchanged, so its shape is the public
        /// contract. Returning the result object directly yields 200 rather than 201.
        /// </summary>
        [HttpPost]
        [ProducesResponseType(typeof(CreateGroupProviderPlanParticipationResult), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public Task<CreateGroupProviderPlanParticipationResult> Create(
            [FromBody] CreateGroupProviderPlanParticipationCommand command,
            CancellationToken cancellationToken)
            => Sender.Send(command, cancellationToken);

        /// <summary>
        /// The `guid` route constraint keeps non-GUID segments from matching this route, so such
        /// requests never reach the handler.
        /// </summary>
        [HttpGet("{id:guid}/plan-participations")]
        [ProducesResponseType(typeof(IReadOnlyList<GroupPlanParticipationDto>), StatusCodes.Status200OK)]
        public Task<IReadOnlyList<GroupPlanParticipationDto>> GetByGroupProvider(
            Guid id,
            CancellationToken cancellationToken)
            => Sender.Send(new GetGroupPlanParticipationsQuery(id), cancellationToken);

        /// <summary>
        /// Uses the same route id as the plan-participations lookup but sends a different query
        /// type, so a separate handler answers it.
        /// </summary>
        [HttpGet("{id:guid}/practices")]
        [ProducesResponseType(typeof(IReadOnlyList<GroupPracticeDto>), StatusCodes.Status200OK)]
        public Task<IReadOnlyList<GroupPracticeDto>> GetPractices(
            Guid id,
            CancellationToken cancellationToken)
            => Sender.Send(new GetGroupPracticesQuery(id), cancellationToken);

        /// <summary>
        /// The id comes only from the route, because the body record has no `Id` field. Each body
        /// field is copied by name into the command, so any field added to the request must also be
        /// mapped here.
        /// </summary>
        [HttpPut("{id:guid}")]
        [ProducesResponseType(typeof(UpdateGroupProviderPlanParticipationResult), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public Task<UpdateGroupProviderPlanParticipationResult> Update(
            Guid id,
            [FromBody] UpdateGroupProviderPlanParticipationRequest request,
            CancellationToken cancellationToken)
            => Sender.Send(new UpdateGroupProviderPlanParticipationCommand(
                    Id: id,
                    EntityProviderId: request.EntityProviderId,
                    PayerId: request.PayerId,
                    PlanId: request.PlanId,
                    ParticipationStatus: request.ParticipationStatus,
                    EffectiveFrom: request.EffectiveFrom,
                    EffectiveTo: request.EffectiveTo,
                    Source: request.Source,
                    IsActive: request.IsActive),
                cancellationToken);

        /// <summary>
        /// Sends only the route id, and the response type is documented as either a result or 404.
        /// </summary>
        [HttpDelete("{id:guid}")]
        [ProducesResponseType(typeof(DeleteGroupProviderPlanParticipationResult), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public Task<DeleteGroupProviderPlanParticipationResult> Delete(
            Guid id,
            CancellationToken cancellationToken)
            => Sender.Send(new DeleteGroupProviderPlanParticipationCommand(id), cancellationToken);

        /// <summary>
        /// Every filter and paging value is nullable, and an omitted parameter is passed on as
        /// null. The controller applies no defaults, so the query handler decides how to treat
        /// missing `page` or `pageSize`. `asOfDate` is a `DateOnly`, while the stored effective
        /// dates in the update body are `DateTime`.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(GetGroupProviderPlanParticipationListResult), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        public Task<GetGroupProviderPlanParticipationListResult> GetList(
            [FromQuery] Guid? entityProviderId,
            [FromQuery] Guid? payerId,
            [FromQuery] Guid? planId,
            [FromQuery] bool? isActive,
            [FromQuery] DateOnly? asOfDate,
            [FromQuery] int? page,
            [FromQuery] int? pageSize,
            CancellationToken cancellationToken)
            => Sender.Send(new GetGroupProviderPlanParticipationListQuery(
                    EntityProviderId: entityProviderId,
                    PayerId: payerId,
                    PlanId: planId,
                    IsActive: isActive,
                    AsOfDate: asOfDate,
                    Page: page,
                    PageSize: pageSize),
                cancellationToken);
    }

    /// <summary>
    /// Body of a PUT, without the id. `EntityProviderId`, `PlanId` and both effective dates may be
    /// null, but `PayerId`, the status, the source and `IsActive` are always present.
    /// </summary>
    public record UpdateGroupProviderPlanParticipationRequest(
        Guid? EntityProviderId,
        Guid PayerId,
        Guid? PlanId,
        ParticipationStatus ParticipationStatus,
        DateTime? EffectiveFrom,
        DateTime? EffectiveTo,
        ParticipationSource Source,
        bool IsActive);
}
