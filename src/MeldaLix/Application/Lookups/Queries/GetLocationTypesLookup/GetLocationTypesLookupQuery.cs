/*
 * Serves the LocationType enum's values as value-label pairs, built by LookupValues when the
 * handler is constructed and returned by ValueListHandler.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetLocationTypesLookup;

public record GetLocationTypesLookupQuery : IRequest<List<ValueLabelDto>>;

public class GetLocationTypesLookupQueryHandler() : ValueListHandler<GetLocationTypesLookupQuery>(LookupValues.Of<LocationType>());
