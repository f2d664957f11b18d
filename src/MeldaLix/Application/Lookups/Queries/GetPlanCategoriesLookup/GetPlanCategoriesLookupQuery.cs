/*
 * Serves the PlanCategory enum's values as value-label pairs, built by LookupValues when the
 * handler is constructed and returned by ValueListHandler.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetPlanCategoriesLookup;

public record GetPlanCategoriesLookupQuery : IRequest<List<ValueLabelDto>>;

public class GetPlanCategoriesLookupQueryHandler() : ValueListHandler<GetPlanCategoriesLookupQuery>(LookupValues.Of<PlanCategory>());
