/*
 * Carries only the id of the rendering provider plan participation to delete.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.RenderingProviderPlanParticipations.Commands.DeleteRenderingProviderPlanParticipation;

public record DeleteRenderingProviderPlanParticipationCommand(Guid Id) : IRequest<Result>;
