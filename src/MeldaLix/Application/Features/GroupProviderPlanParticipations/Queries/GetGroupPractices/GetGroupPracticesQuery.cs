using MediatR;

namespace MeldaLix.Application.Features.GroupProviderPlanParticipations.Queries.GetGroupPractices;

public record GetGroupPracticesQuery(Guid GroupProviderId) : IRequest<IReadOnlyList<GroupPracticeDto>>;

public record GroupPracticeDto(Guid Id, string LegalName, string? GroupNpi);
