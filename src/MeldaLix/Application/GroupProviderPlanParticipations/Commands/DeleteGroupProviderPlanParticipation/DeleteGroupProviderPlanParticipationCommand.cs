/*
 * Delete request for one group-provider participation by id, answered with a Result.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.GroupProviderPlanParticipations.Commands.DeleteGroupProviderPlanParticipation;

public record DeleteGroupProviderPlanParticipationCommand(Guid Id) : IRequest<Result>;
