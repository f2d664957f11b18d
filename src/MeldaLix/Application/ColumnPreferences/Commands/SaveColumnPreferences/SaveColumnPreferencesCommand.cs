/*
 * Saves one caller's column layout for one table key as a JSON string, one row per user and table.
 * The handler checks the key, then parses the caller's id. It loads the row or adds a new one,
 * overwrites its JSON and saves. The request's own values are echoed back as the response.
 */
using System.Text.Json;
using MediatR;
using MeldaLix.Application.ColumnPreferences.Models;
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.ColumnPreferences.Commands.SaveColumnPreferences;

/// <summary>Stores the caller's columns of a table, replacing what was saved before.</summary>
public record SaveColumnPreferencesCommand(string TableKey, List<ColumnPreferenceDto> Columns) : IRequest<ColumnPreferencesResponse>;

public class SaveColumnPreferencesCommandHandler(IApplicationDbContext context, IUser currentUser) : IRequestHandler<SaveColumnPreferencesCommand, ColumnPreferencesResponse>
{
    public async Task<ColumnPreferencesResponse> Handle(SaveColumnPreferencesCommand request, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(request.TableKey)) throw new ValidationException("TableKey", "tableKey is required.");
        // A missing or non-GUID caller id throws, so no row is written without a user.
        if (!Guid.TryParse(currentUser.Id, out var userId)) throw new UnauthorizedAccessException();
        // The lookup and the add before the save together insert the first row or update the
        // existing one.
        var row = await context.ColumnPreferences.FirstOrDefaultAsync(p => p.UserId == userId && p.TableKey == request.TableKey, ct);
        if (row is null) context.ColumnPreferences.Add(row = new ColumnPreference { UserId = userId, TableKey = request.TableKey });
        // The whole list is replaced, not merged with what was stored.
        row.ColumnsJson = JsonSerializer.Serialize(request.Columns);
        await context.SaveChangesAsync(ct);
        // The response is built from the request, not read back from the stored row.
        return new ColumnPreferencesResponse(request.TableKey, request.Columns);
    }
}
