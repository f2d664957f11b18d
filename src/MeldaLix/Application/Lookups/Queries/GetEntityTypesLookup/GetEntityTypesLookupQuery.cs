/*
 * Serves the EntityType enum's values as value-label pairs, built by LookupValues when the handler
 * is constructed and returned by ValueListHandler.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetEntityTypesLookup;

public record GetEntityTypesLookupQuery : IRequest<List<ValueLabelDto>>;

public class GetEntityTypesLookupQueryHandler() : ValueListHandler<GetEntityTypesLookupQuery>(LookupValues.Of<EntityType>());
