/*
 * Requests deletion of one entity plan participation by its id.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.EntityPlanParticipations.Commands.DeleteEntityPlanParticipation;

public record DeleteEntityPlanParticipationCommand(Guid Id) : IRequest<Result>;
