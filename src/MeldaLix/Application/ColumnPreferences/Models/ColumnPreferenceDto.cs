/*
 * One column's key, visibility and order, and a table's list of them.
 */
namespace MeldaLix.Application.ColumnPreferences.Models;

public record ColumnPreferenceDto(string Key, bool Visible, int Order);

public record ColumnPreferencesResponse(string TableKey, List<ColumnPreferenceDto> Columns);
