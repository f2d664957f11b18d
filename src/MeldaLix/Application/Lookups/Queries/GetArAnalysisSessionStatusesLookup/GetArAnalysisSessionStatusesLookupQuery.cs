/*
 * Answers the session-status lookup with every ArAnalysisSessionStatus member, each labelled by
 * splitting its name at case changes.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetArAnalysisSessionStatusesLookup;

public record GetArAnalysisSessionStatusesLookupQuery : IRequest<List<ValueLabelDto>>;

public class GetArAnalysisSessionStatusesLookupQueryHandler() : ValueListHandler<GetArAnalysisSessionStatusesLookupQuery>(LookupValues.Of<ArAnalysisSessionStatus>());
