/*
 * Serves four fixed NSA category labels, listed inline as strings rather than an enum, as
 * value-label pairs through the shared ValueListHandler.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetNsaCategoriesLookup;

public record GetNsaCategoriesLookupQuery : IRequest<List<ValueLabelDto>>;

public class GetNsaCategoriesLookupQueryHandler() : ValueListHandler<GetNsaCategoriesLookupQuery>(LookupValues.Of("Emergency", "Non-Emergency at In-Network Facility", "Air Ambulance", "Not Applicable"));
