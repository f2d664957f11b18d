/*
 * Reads the caller's saved column list for one table key. It fetches only the stored JSON string
 * and deserializes it into the same response shape the save handler returns.
 */
using System.Text.Json;
using MediatR;
using MeldaLix.Application.ColumnPreferences.Models;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.ColumnPreferences.Queries.GetColumnPreferences;

/// <summary>The caller's columns of a table; an empty list when none are saved.</summary>
public record GetColumnPreferencesQuery(string TableKey) : IRequest<ColumnPreferencesResponse>;

public class GetColumnPreferencesQueryHandler(IApplicationDbContext context, IUser currentUser) : IRequestHandler<GetColumnPreferencesQuery, ColumnPreferencesResponse>
{
    public async Task<ColumnPreferencesResponse> Handle(GetColumnPreferencesQuery request, CancellationToken ct)
    {
        // An unparseable caller id falls back to Guid.Empty instead of throwing, so the lookup
        // finds only a row stored under that id.
        var userId = Guid.TryParse(currentUser.Id, out var id) ? id : Guid.Empty;
        var json = await context.ColumnPreferences.Where(p => p.UserId == userId && p.TableKey == request.TableKey)
            .Select(p => p.ColumnsJson).FirstOrDefaultAsync(ct);
        // No row gives an empty list; a row's JSON is deserialized with default options, as the
        // save handler serialized it.
        return new ColumnPreferencesResponse(request.TableKey, json is null ? new() : JsonSerializer.Deserialize<List<ColumnPreferenceDto>>(json)!);
    }
}
