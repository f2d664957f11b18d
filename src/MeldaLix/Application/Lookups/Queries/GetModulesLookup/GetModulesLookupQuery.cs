/*
 * Lists every module as id, number and name, ordered by module number.
 */
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Lookups.Queries.GetModulesLookup;

public record ModuleLookupDto(Guid Id, int Number, string Name);

public record GetModulesLookupQuery : IRequest<List<ModuleLookupDto>>;

public class GetModulesLookupQueryHandler(IApplicationDbContext db) : IRequestHandler<GetModulesLookupQuery, List<ModuleLookupDto>>
{
    /// <summary>
    /// No organization filter is applied, so every caller gets the same list, and modules that
    /// share a Number come back in no set order.
    /// </summary>
    public Task<List<ModuleLookupDto>> Handle(GetModulesLookupQuery request, CancellationToken ct) =>
        db.Modules.OrderBy(m => m.Number).Select(m => new ModuleLookupDto(m.Id, m.Number, m.Name)).ToListAsync(ct);
}
