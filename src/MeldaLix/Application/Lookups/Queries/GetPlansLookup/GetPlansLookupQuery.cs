/*
 * Lists the plans of the organization given in the request, sorted by plan name, together with
 * each plan's payer id.
 */
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Lookups.Queries.GetPlansLookup;

public record PlanLookupDto(Guid Id, string PlanName, Guid? PayerId);

/// <summary>
/// A null PayerId returns all of the organization's plans. A value keeps only the plans with that
/// payer, so plans with no payer drop out.
/// </summary>
public record GetPlansLookupQuery(Guid? PayerId, Guid? OrganizationId) : IRequest<List<PlanLookupDto>>;

public class GetPlansLookupQueryHandler(IApplicationDbContext db) : IRequestHandler<GetPlansLookupQuery, List<PlanLookupDto>>
{
    public Task<List<PlanLookupDto>> Handle(GetPlansLookupQuery request, CancellationToken ct) =>
        db.Plans.Where(p => p.OrganizationId == request.OrganizationId && (request.PayerId == null || p.PayerId == request.PayerId))
            .OrderBy(p => p.PlanName).Select(p => new PlanLookupDto(p.Id, p.PlanName, p.PayerId)).ToListAsync(ct);
}
