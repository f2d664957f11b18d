/*
 * Serves the ParticipationStatus enum's values as value-label pairs, built by LookupValues when
 * the handler is constructed and returned by ValueListHandler.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetParticipationStatusesLookup;

public record GetParticipationStatusesLookupQuery : IRequest<List<ValueLabelDto>>;

public class GetParticipationStatusesLookupQueryHandler() : ValueListHandler<GetParticipationStatusesLookupQuery>(LookupValues.Of<ParticipationStatus>());
