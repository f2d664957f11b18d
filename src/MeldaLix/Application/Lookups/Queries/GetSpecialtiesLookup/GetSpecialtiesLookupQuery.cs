/*
 * Serves the Specialty enum's values as value-label pairs, built by LookupValues when the handler
 * is constructed and returned by ValueListHandler.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetSpecialtiesLookup;

public record GetSpecialtiesLookupQuery : IRequest<List<ValueLabelDto>>;

public class GetSpecialtiesLookupQueryHandler() : ValueListHandler<GetSpecialtiesLookupQuery>(LookupValues.Of<Specialty>());
