/*
 * Serves the ParticipationSource enum's values as value-label pairs, built by LookupValues when
 * the handler is constructed and returned by ValueListHandler.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetParticipationSourcesLookup;

public record GetParticipationSourcesLookupQuery : IRequest<List<ValueLabelDto>>;

public class GetParticipationSourcesLookupQueryHandler() : ValueListHandler<GetParticipationSourcesLookupQuery>(LookupValues.Of<ParticipationSource>());
