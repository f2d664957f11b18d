/*
 * Holds one page of query results with the total count. CreateAsync counts the whole query, then
 * fetches one page with Skip and Take. The constructor derives the page count from the total and
 * the page size.
 */
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Common.Models;

public class PaginatedList<T>
{
    public IReadOnlyCollection<T> Items { get; }
    public int PageNumber { get; }
    public int TotalPages { get; }
    public int TotalCount { get; }

    public PaginatedList(IReadOnlyCollection<T> items, int count, int pageNumber, int pageSize)
    {
        PageNumber = pageNumber;
        // Rounds up: 21 items at 10 per page give 3 pages. A page size of zero or less gives 0
        // pages instead of dividing by zero.
        TotalPages = pageSize <= 0 ? 0 : (int)Math.Ceiling(count / (double)pageSize);
        TotalCount = count;
        Items = items;
    }

    public bool HasPreviousPage => PageNumber > 1;

    /// <summary>
    /// An empty result has 0 pages, so HasNextPage is false even on page 1.
    /// </summary>
    public bool HasNextPage => PageNumber < TotalPages;

    public static async Task<PaginatedList<T>> CreateAsync(IQueryable<T> source, int pageNumber, int pageSize, CancellationToken cancellationToken = default)
    {
        // Page number and size are raised to at least 1, so page 0 reads page 1.
        pageNumber = Math.Max(1, pageNumber);
        pageSize = Math.Max(1, pageSize);
        var count = await source.CountAsync(cancellationToken);
        var items = await source.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToListAsync(cancellationToken);
        return new PaginatedList<T>(items, count, pageNumber, pageSize);
    }
}
