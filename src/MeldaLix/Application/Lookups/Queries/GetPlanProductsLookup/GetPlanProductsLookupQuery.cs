/*
 * Serves six fixed plan product labels, given inline as strings rather than an enum, as
 * value-label pairs through the shared ValueListHandler.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetPlanProductsLookup;

public record GetPlanProductsLookupQuery : IRequest<List<ValueLabelDto>>;

public class GetPlanProductsLookupQueryHandler() : ValueListHandler<GetPlanProductsLookupQuery>(LookupValues.Of("Individual", "Small Group", "Large Group", "Medicare", "Medicaid", "Other"));
