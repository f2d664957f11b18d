/*
 * Lists the payers of the organization named in the request as id and name, sorted by payer name.
 */
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Lookups.Queries.GetPayersLookup;

public record PayerLookupDto(Guid Id, string PayerName);

public record GetPayersLookupQuery(Guid? OrganizationId) : IRequest<List<PayerLookupDto>>;

public class GetPayersLookupQueryHandler(IApplicationDbContext db) : IRequestHandler<GetPayersLookupQuery, List<PayerLookupDto>>
{
    /// <summary>
    /// OrganizationId is taken from the request as given, and nothing here replaces a null with the
    /// current organization.
    /// </summary>
    public Task<List<PayerLookupDto>> Handle(GetPayersLookupQuery request, CancellationToken ct) =>
        db.Payers.Where(p => p.OrganizationId == request.OrganizationId).OrderBy(p => p.PayerName)
            .Select(p => new PayerLookupDto(p.Id, p.PayerName)).ToListAsync(ct);
}
