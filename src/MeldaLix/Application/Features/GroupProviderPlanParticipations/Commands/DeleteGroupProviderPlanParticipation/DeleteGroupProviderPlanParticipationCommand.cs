using MediatR;

namespace MeldaLix.Application.Features.GroupProviderPlanParticipations.Commands.DeleteGroupProviderPlanParticipation;

public record DeleteGroupProviderPlanParticipationCommand(Guid Id) : IRequest<DeleteGroupProviderPlanParticipationResult>;

public record DeleteGroupProviderPlanParticipationResult(Guid Id, bool Deleted);
