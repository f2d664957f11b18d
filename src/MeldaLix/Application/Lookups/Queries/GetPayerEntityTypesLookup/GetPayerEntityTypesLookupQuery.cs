/*
 * Serves the PayerEntityType enum's values as value-label pairs, built by LookupValues when the
 * handler is constructed and returned by ValueListHandler.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetPayerEntityTypesLookup;

public record GetPayerEntityTypesLookupQuery : IRequest<List<ValueLabelDto>>;

public class GetPayerEntityTypesLookupQueryHandler() : ValueListHandler<GetPayerEntityTypesLookupQuery>(LookupValues.Of<PayerEntityType>());
