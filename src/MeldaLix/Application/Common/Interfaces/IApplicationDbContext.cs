using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// The data the handlers read and write. Each area adds its sets in a partial file of its own
/// (IApplicationDbContext.&lt;Area&gt;.cs), beside the DbContext's partial of the same name.
/// </summary>
public partial interface IApplicationDbContext
{
    DbSet<Organization> Organizations { get; }
    DbSet<User> Users { get; }

    Task<int> SaveChangesAsync(CancellationToken cancellationToken);
}
