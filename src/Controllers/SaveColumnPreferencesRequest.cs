/*
 * Carries one table's key with the list of column settings to save for it.
 */
using MeldaLix.Application.ColumnPreferences.Models;

namespace MeldaLix.Api.Controllers;

public record SaveColumnPreferencesRequest(
    string TableKey,
    List<ColumnPreferenceDto> Columns);
