/*
 * Turns spreadsheet rows into providers and saves either all of them or none. Entity names and
 * existing NPIs are loaded once before the loop. Each row then collects its own errors, each
 * prefixed with its row number, and any error returns the result without saving.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Entities;
using MeldaLix.Application.Settings;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityProviders.Commands.ImportEntityProviders;

/// <summary>Imports providers (NPI unique in the organization and the sheet), each linked to the entities named; every row valid or none saved.</summary>
public class EntityProvidersImporter : ISettingsImporter
{
    private readonly IApplicationDbContext _db;

    public EntityProvidersImporter(IApplicationDbContext db) => _db = db;

    public SettingsImportType Type => SettingsImportType.Providers;

    public IReadOnlyList<string> Columns { get; } = new[] { "Provider Name", "NPI", "SSN", "Credential", "Primary Specialty", "Entities", "Active" };

    public async Task<BulkImportResult> ImportAsync(Guid organizationId, IReadOnlyList<ImportRow> rows, CancellationToken cancellationToken)
    {
        var result = new BulkImportResult();
        var entitiesByName = await EntityNames.LoadAsync(_db, organizationId, cancellationToken);
        // Seeded with every NPI already stored for the organization. Rows add to it below, so a
        // repeat within the sheet is caught the same way as one already saved.
        var npis = (await _db.EntityProviders.Where(p => p.OrganizationId == organizationId).Select(p => p.Npi).ToListAsync(cancellationToken)).ToHashSet();
        var providers = new List<EntityProvider>();
        foreach (var row in rows)
        {
            var errors = new List<string>();
            // When the parse fails, credential holds the enum default, but the row is then in
            // error and is never saved.
            if (!EntityRules.TryEnum<ProviderCredential>(row.Get("Credential"), out var credential))
                errors.Add($"Credential '{row.Get("Credential")}' is not valid.");
            Specialty? specialty = null;
            // An empty specialty cell is allowed and stays null.
            if (row.Get("Primary Specialty").Length > 0)
            {
                if (EntityRules.TryEnum<Specialty>(row.Get("Primary Specialty"), out var parsed)) specialty = parsed;
                else errors.Add($"Primary specialty '{row.Get("Primary Specialty")}' is not valid.");
            }
            var active = EntityRules.ParseActive(row.Get("Active"));
            if (active == null)
                errors.Add($"Active '{row.Get("Active")}' must be Yes or No.");
            var provider = new EntityProvider
            {
                OrganizationId = organizationId,
                ProviderName = row.Get("Provider Name"),
                Npi = row.Get("NPI"),
                Ssn = row.Get("SSN").Length == 0 ? null : row.Get("SSN"),
                Credential = credential,
                PrimarySpecialty = specialty,
                IsActive = active ?? true,
                Entities = EntityNames.Resolve(entitiesByName, row.Get("Entities"), errors),
            };
            // Field rules run only when parsing and entity resolution gave no errors.
            if (errors.Count == 0)
                errors.AddRange(EntityRules.Provider(provider.ProviderName, provider.Npi, provider.Ssn, provider.Credential, provider.PrimarySpecialty));
            // Add returns false for an NPI that is already present. Example: rows 2 and 5 share
            // NPI X; row 2 adds X, and row 5 reports 'Row 5: A provider with NPI X already
            // exists.' A row that fails earlier checks never adds its NPI.
            if (errors.Count == 0 && !npis.Add(provider.Npi))
                errors.Add($"A provider with NPI {provider.Npi} already exists.");
            result.Errors.AddRange(errors.Select(e => $"Row {row.RowNumber}: {e}"));
            // Invalid rows are kept in the list too; the list is saved only when no row had
            // errors.
            providers.Add(provider);
        }

        if (result.Errors.Count > 0)
            return result;
        _db.EntityProviders.AddRange(providers);
        await _db.SaveChangesAsync(cancellationToken);
        result.Success = true;
        result.RowsImported = providers.Count;
        return result;
    }
}
