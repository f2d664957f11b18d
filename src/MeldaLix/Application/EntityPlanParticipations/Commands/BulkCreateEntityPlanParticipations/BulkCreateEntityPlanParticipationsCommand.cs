using Ardalis.Result;
using MediatR;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.EntityPlanParticipations.Commands.BulkCreateEntityPlanParticipations;

/// <summary>One entity and payer over several plans, saved together; the new ids in plan order.</summary>
public record BulkCreateEntityPlanParticipationsCommand(
    Guid EntityId, Guid PayerId, List<Guid> PlanIds, ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom, DateTime? EffectiveTo, ParticipationSource Source, bool IsActive = true) : IRequest<Result<List<Guid>>>;
