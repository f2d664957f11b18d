/*
 * Serves seven fixed plan type labels, given inline as strings rather than an enum, as value-label
 * pairs through the shared ValueListHandler.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetPlanTypesLookup;

public record GetPlanTypesLookupQuery : IRequest<List<ValueLabelDto>>;

public class GetPlanTypesLookupQueryHandler() : ValueListHandler<GetPlanTypesLookupQuery>(LookupValues.Of("HMO", "PPO", "EPO", "POS", "HDHP", "Indemnity", "Other"));
