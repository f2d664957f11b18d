/*
 * Holds one practice's Id, legal name and optional group NPI.
 */
namespace MeldaLix.Application.Features.GroupProviderPlanParticipations.Queries.GetGroupPractices;

public record GroupPracticeDto(Guid Id, string LegalName, string? GroupNpi);
