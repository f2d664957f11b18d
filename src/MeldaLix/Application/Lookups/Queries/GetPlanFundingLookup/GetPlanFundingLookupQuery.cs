/*
 * Serves four fixed plan funding labels, given inline as strings rather than an enum, as
 * value-label pairs through the shared ValueListHandler.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetPlanFundingLookup;

public record GetPlanFundingLookupQuery : IRequest<List<ValueLabelDto>>;

public class GetPlanFundingLookupQueryHandler() : ValueListHandler<GetPlanFundingLookupQuery>(LookupValues.Of("Fully Insured", "Self Funded", "Level Funded", "Government"));
