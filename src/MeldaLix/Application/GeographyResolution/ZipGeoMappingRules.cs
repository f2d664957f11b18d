/*
 * Holds the rules shared by every mapping write path. Create and update go through SaveAsync,
 * which runs CheckAsync, then Apply, then SaveChangesAsync. The import calls Check and Apply
 * directly and does its own duplicate check. GetAsync and Projection serve both reads and writes.
 */
using System.Linq.Expressions;
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.FeeSchedules;
using MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappings;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.GeographyResolution;

/// <summary>The fields a mapping is written from (create, update, import).</summary>
public interface IZipGeoMappingFields
{
    ZipGeoFsCategory FsCategory { get; }
    string State { get; }
    string Zip { get; }
    int Year { get; }
    string? CaseMixGroupCode { get; }
    string? GeoCode { get; }
    string? Description { get; }
    bool IsActive { get; }
}

/// <summary>
/// Plain carrier of the fields for rows read by the import.
/// </summary>
public record ZipGeoMappingFields(ZipGeoFsCategory FsCategory, string State, string Zip, int Year, string? CaseMixGroupCode, string? GeoCode,
    string? Description, bool IsActive) : IZipGeoMappingFields;

public static class ZipGeoMappingRules
{
    public static readonly Expression<Func<ZipGeoMapping, ZipGeoMappingDto>> Projection = m => new ZipGeoMappingDto(
        m.Id, m.FsCategory, m.State, m.Zip, m.Year, m.CaseMixGroupCode, m.GeoCode, m.Description, m.IsActive, m.CreatedAt, m.UpdatedAt);

    /// <summary>
    /// Matches on id and organization together, so a mapping of another organization is reported as
    /// not found.
    /// </summary>
    public static async Task<ZipGeoMapping> GetAsync(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg, Guid id, CancellationToken ct)
    {
        var orgId = await currentOrg.RequireOrganizationAsync(ct);
        return await db.ZipGeoMappings.FirstOrDefaultAsync(m => m.Id == id && m.OrganizationId == orgId, ct)
            ?? throw new NotFoundException("Zip-geo mapping not found.");
    }

    /// <summary>Field errors (see Check), and one mapping per category, ZIP and year.</summary>
    public static async Task<List<string>> CheckAsync(IApplicationDbContext db, Guid orgId, Guid? selfId, IZipGeoMappingFields f, CancellationToken ct)
    {
        var errors = Check(f);
        var zip = FeeScheduleRules.Norm(f.Zip);
        // The database is queried only when the fields pass. selfId keeps the mapping being
        // updated from counting against itself. Uniqueness is per organization, category, ZIP and
        // year.
        if (errors.Count == 0 && await db.ZipGeoMappings.AnyAsync(m => m.OrganizationId == orgId && m.Id != selfId && m.FsCategory == f.FsCategory
                && m.Zip == zip && m.Year == f.Year, ct))
            errors.Add($"A {f.FsCategory} mapping for ZIP {zip} and year {f.Year} already exists");
        return errors;
    }

    /// <summary>A 2-letter state, a 5-digit ZIP, a year 1900-2200 and a geo code.</summary>
    public static List<string> Check(IZipGeoMappingFields f)
    {
        var errors = new List<string>();
        var (state, zip) = (FeeScheduleRules.Norm(f.State), FeeScheduleRules.Norm(f.Zip));
        // Enum.IsDefined catches integers cast to the enum that name no member.
        if (!Enum.IsDefined(f.FsCategory)) errors.Add("FS Category is not a known value");
        // "TX" passes; "T1" or "TEX" fails.
        if (state.Length != 2 || !state.All(char.IsLetter)) errors.Add("State must be a 2-letter code");
        if (zip.Length != 5 || !zip.All(char.IsDigit)) errors.Add("Zip must be 5 digits");
        // Bounds are inclusive: 1900 and 2200 pass, and 0 fails.
        if (f.Year is < 1900 or > 2200) errors.Add("Year must be between 1900 and 2200");
        // Case Mix Group Code is not required here, even for Inpatient.
        if (string.IsNullOrWhiteSpace(f.GeoCode)) errors.Add("Geo Code is required");
        return errors;
    }

    /// <summary>
    /// Validates nothing; callers run Check or CheckAsync first.
    /// </summary>
    public static void Apply(ZipGeoMapping m, IZipGeoMappingFields f)
    {
        m.FsCategory = f.FsCategory;
        m.State = FeeScheduleRules.Norm(f.State);
        m.Zip = FeeScheduleRules.Norm(f.Zip);
        m.Year = f.Year;
        // Blank optional codes and descriptions are stored as null, not as empty text.
        m.CaseMixGroupCode = string.IsNullOrWhiteSpace(f.CaseMixGroupCode) ? null : FeeScheduleRules.Norm(f.CaseMixGroupCode);
        m.GeoCode = FeeScheduleRules.Norm(f.GeoCode);
        // Description is only trimmed, while the codes go through Norm.
        m.Description = string.IsNullOrWhiteSpace(f.Description) ? null : f.Description.Trim();
        m.IsActive = f.IsActive;
    }

    public static async Task SaveAsync(IApplicationDbContext db, ZipGeoMapping m, IZipGeoMappingFields f, CancellationToken ct)
    {
        // The checks run before Apply, so a failing request leaves the entity's fields unchanged.
        FeeScheduleRules.ThrowIfAny(await CheckAsync(db, m.OrganizationId, m.Id, f, ct), "ZipGeoMapping");
        Apply(m, f);
        await db.SaveChangesAsync(ct);
    }
}
