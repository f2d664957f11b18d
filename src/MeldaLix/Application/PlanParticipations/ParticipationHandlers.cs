/*
 * A generic base that holds the participation logic for one owner kind; a derived area supplies
 * only how to read and set the owner and which owner ids exist. Reads go through Rows, which
 * projects the entity to a DTO in SQL with the owner expressions spliced in; list, detail and
 * owner queries then filter that projection. Writes share CheckAsync for validation and Apply for
 * copying fields, so create, update and import keep the same rules. Create and import save
 * everything in one SaveChanges or nothing.
 */
using System.Globalization;
using System.Linq.Expressions;
using Ardalis.Result;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Entities;
using MeldaLix.Application.Payers.Models;
using MeldaLix.Application.Settings;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

namespace MeldaLix.Application.PlanParticipations;

/// <summary>
/// List, detail, create, update, delete and import of one kind of participation, all scoped to the
/// caller's organization. An area names its owner (id, name, the owners that exist) and sends its
/// requests here.
/// </summary>
public abstract class ParticipationHandlers<T, TList, TDetail>(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    where T : PlanParticipation, new()
    where TList : PlanParticipationDto, new()
    where TDetail : PlanParticipationDto, new()
{
    protected IApplicationDbContext Db => db;

    /// <summary>
    /// Owner id and name are expressions rather than delegates so that Rows can splice them into
    /// the SQL projection; EF must be able to translate them.
    /// </summary>
    protected abstract Expression<Func<T, Guid?>> OwnerId { get; }
    protected abstract Expression<Func<T, string?>> OwnerName { get; }
    /// <summary>
    /// Used in the NotFound and Conflict messages, for example "{OwnerLabel} not found."
    /// </summary>
    protected abstract string OwnerLabel { get; }
    /// <summary>
    /// Ids of the owners in an organization; CheckAsync asks whether a given owner id is among
    /// them.
    /// </summary>
    protected abstract IQueryable<Guid> Owners(Guid organizationId);
    /// <summary>
    /// Apply calls this with the field set's owner id, which may be null.
    /// </summary>
    protected abstract void SetOwner(T participation, Guid? ownerId);

    /// <summary>
    /// Casts the context to DbContext to reach Set&lt;T&gt;, so the context given must be a
    /// DbContext.
    /// </summary>
    private DbSet<T> Set => ((DbContext)db).Set<T>();

    /// <summary>
    /// Search field names are case-insensitive. owner, entityName, facilityName and providerName
    /// all map to OwnerName, so each area's own name for the owner column works.
    /// </summary>
    private static readonly Dictionary<string, Expression<Func<TList, string?>>> SearchKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        ["owner"] = d => d.OwnerName, ["entityName"] = d => d.OwnerName, ["facilityName"] = d => d.OwnerName, ["providerName"] = d => d.OwnerName,
        ["payerName"] = d => d.PayerName, ["planName"] = d => d.PlanName, ["createdBy"] = d => d.CreatedBy,
    };

    /// <summary>
    /// Sorting uses the same owner aliases; createdAt and createdOn both sort by CreatedAt.
    /// </summary>
    private static readonly Dictionary<string, Expression<Func<TList, object?>>> SortKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        ["owner"] = d => d.OwnerName, ["entityName"] = d => d.OwnerName, ["facilityName"] = d => d.OwnerName, ["providerName"] = d => d.OwnerName,
        ["payerName"] = d => d.PayerName, ["planName"] = d => d.PlanName, ["participationStatus"] = d => d.ParticipationStatus,
        ["effectiveFrom"] = d => d.EffectiveFrom, ["effectiveTo"] = d => d.EffectiveTo, ["source"] = d => d.Source,
        ["isActive"] = d => d.IsActive, ["createdBy"] = d => d.CreatedBy, ["createdAt"] = d => d.CreatedAt, ["createdOn"] = d => d.CreatedAt,
    };

    /// <summary>Rows of the organization as <typeparamref name="TDto"/>, the owner filled from the area's expressions.</summary>
    private IQueryable<TDto> Rows<TDto>(Guid? organizationId) where TDto : PlanParticipationDto, new()
    {
        // A template projection whose owner id and owner name are lambda parameters. They are
        // replaced below with the area's expression bodies, so EF sees one plain T-to-TDto lambda.
        Expression<Func<T, Guid?, string?, TDto>> shape = (p, ownerId, ownerName) => new TDto
        {
            Id = p.Id, OwnerId = ownerId, OwnerName = ownerName, PayerId = p.PayerId, PayerName = p.Payer!.PayerName,
            PlanId = p.PlanId, PlanName = p.Plan != null ? p.Plan.PlanName : null, ParticipationStatus = p.ParticipationStatus,
            EffectiveFrom = p.EffectiveFrom, EffectiveTo = p.EffectiveTo, Source = p.Source, IsActive = p.IsActive,
            CreatedAt = p.CreatedAt, CreatedBy = p.CreatedBy, UpdatedAt = p.UpdatedAt, UpdatedBy = p.UpdatedBy
        };
        // This is the final lambda's only parameter. The owner expressions' own parameters are
        // rebound to it, because a body that refers to a parameter outside its lambda cannot be
        // translated or compiled.
        var p = shape.Parameters[0];
        // Reading the pair once keeps each replaced parameter and the body it appears in from the
        // same lambda instance.
        var (ownerId, ownerName) = (OwnerId, OwnerName); // each read builds a new lambda
        // The inner Replace puts p into the owner-id body, and the outer Replace puts that body
        // where shape used ownerId; the next line does the same for the name.
        var body = ReplacingExpressionVisitor.Replace(shape.Parameters[1], ReplacingExpressionVisitor.Replace(ownerId.Parameters[0], p, ownerId.Body), shape.Body);
        body = ReplacingExpressionVisitor.Replace(shape.Parameters[2], ReplacingExpressionVisitor.Replace(ownerName.Parameters[0], p, ownerName.Body), body);
        // The organization filter runs on the entity before Select, so every DTO query built on
        // Rows is limited to one organization.
        return Set.AsNoTracking().Where(x => x.OrganizationId == organizationId).Select(Expression.Lambda<Func<T, TDto>>(body, p));
    }

    /// <summary>
    /// Each supplied filter adds an AND condition to the projected DTO query, so the owner and plan
    /// name filters run on the spliced expressions in SQL.
    /// </summary>
    protected async Task<IQueryable<TList>> QueryAsync(IParticipationListQuery r, CancellationToken cancellationToken)
    {
        var q = Rows<TList>(await currentOrg.GetCurrentOrganizationIdAsync(cancellationToken));
        if (r.OwnerId is { } ownerId) q = q.Where(d => d.OwnerId == ownerId);
        if (r.PayerId is { } payerId) q = q.Where(d => d.PayerId == payerId);
        if (r.PlanId is { } planId) q = q.Where(d => d.PlanId == planId);
        if (r.IsActive is { } active) q = q.Where(d => d.IsActive == active);
        if (r.AsOfDate is { } asOf)
        {
            // This is midnight of the day. Apply stores effective dates with the time dropped, so
            // a row whose range starts or ends on that day matches, and a missing bound counts as
            // open.
            var day = asOf.ToDateTime(TimeOnly.MinValue);
            q = q.Where(d => (d.EffectiveFrom == null || d.EffectiveFrom <= day) && (d.EffectiveTo == null || d.EffectiveTo >= day));
        }
        if (!string.IsNullOrWhiteSpace(r.FilterOwner)) q = q.Where(d => d.OwnerName != null && EF.Functions.ILike(d.OwnerName, QueryHelpers.Like(r.FilterOwner)));
        if (!string.IsNullOrWhiteSpace(r.FilterPlan)) q = q.Where(d => d.PlanName != null && EF.Functions.ILike(d.PlanName, QueryHelpers.Like(r.FilterPlan)));
        if (r.FilterParticipationStatus is { } status) q = q.Where(d => d.ParticipationStatus == status);
        if (r.FilterSource is { } source) q = q.Where(d => d.Source == source);
        // These four bounds drop the time and are inclusive; a row with no date on the filtered
        // side never matches.
        if (r.FilterEffectiveFromFrom is { } fromFrom) q = q.Where(d => d.EffectiveFrom >= fromFrom.Date);
        if (r.FilterEffectiveFromTo is { } fromTo) q = q.Where(d => d.EffectiveFrom <= fromTo.Date);
        if (r.FilterEffectiveToFrom is { } toFrom) q = q.Where(d => d.EffectiveTo >= toFrom.Date);
        if (r.FilterEffectiveToTo is { } toTo) q = q.Where(d => d.EffectiveTo <= toTo.Date);
        // Creator is matched by exact equality here, not by the contains pattern used for owner
        // and plan.
        if (!string.IsNullOrWhiteSpace(r.FilterCreatedBy)) q = q.Where(d => d.CreatedBy == r.FilterCreatedBy);
        if (r.FilterCreatedFrom is { } from) q = q.Where(d => d.CreatedAt >= from.ToUniversalTime());
        if (r.FilterCreatedTo is { } to) q = q.Where(d => d.CreatedAt < CodeSetQueryExtensions.CreatedEnd(to));
        // Search and sort look the request's field names up in SearchKeys and SortKeys; CreatedAt
        // is also passed to Sort.
        return q.Search(r.Search, r.SearchField, r.SearchFields, SearchKeys).Sort(r.SortBy, r.SortOrder, SortKeys, d => d.CreatedAt);
    }

    /// <summary>Every participation of one owner, newest first.</summary>
    protected async Task<List<TDto>> OwnerRowsAsync<TDto>(Guid ownerId, CancellationToken cancellationToken) where TDto : PlanParticipationDto, new() =>
        await Rows<TDto>(await currentOrg.GetCurrentOrganizationIdAsync(cancellationToken))
            .Where(d => d.OwnerId == ownerId).OrderByDescending(d => d.CreatedAt).ToListAsync(cancellationToken);

    protected async Task<PaginatedList<TList>> ListAsync(IParticipationListQuery r, CancellationToken cancellationToken) =>
        await PaginatedList<TList>.CreateAsync(await QueryAsync(r, cancellationToken), r.PageNumber, r.PageSize, cancellationToken);

    /// <summary>
    /// A row of another organization is treated like a missing one and gives NotFound.
    /// </summary>
    protected async Task<Result<TDetail>> DetailAsync(Guid id, CancellationToken cancellationToken)
    {
        var orgId = await currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        var dto = await Rows<TDetail>(orgId).FirstOrDefaultAsync(d => d.Id == id, cancellationToken);
        return dto is null ? Result.NotFound() : dto;
    }

    /// <summary>Stores one participation per field set, all or none; the organization is the caller's unless given.</summary>
    protected async Task<Result<List<Guid>>> AddAsync(Guid? organizationId, IEnumerable<IParticipationFields> rows, CancellationToken cancellationToken)
    {
        // Sheet import passes its organization, and commands that pass null use the caller's.
        // Forbidden follows when that is null too.
        organizationId ??= await currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        if (organizationId is not { } orgId)
            return Result.Forbidden();
        var added = new List<T>();
        // Rows are checked in order, and the first failing check is returned as is. Because
        // AddRange and SaveChanges come after the loop, a failure saves none of the rows.
        foreach (var fields in rows)
        {
            var check = await CheckAsync(orgId, fields, cancellationToken);
            if (!check.IsSuccess)
                return check;
            added.Add(Apply(new T { OrganizationId = orgId }, fields));
        }
        Set.AddRange(added);
        await db.SaveChangesAsync(cancellationToken);
        // Ids are read after saving, in the order the field sets came in.
        return added.Select(p => p.Id).ToList();
    }

    /// <summary>
    /// A single create is an AddAsync of one field set. Map takes its one id, and a failed result
    /// passes through unchanged.
    /// </summary>
    protected async Task<Result<Guid>> CreateAsync(Guid? organizationId, IParticipationFields fields, CancellationToken cancellationToken) =>
        (await AddAsync(organizationId, [fields], cancellationToken)).Map(ids => ids[0]);

    protected async Task<Result> UpdateAsync(Guid id, IParticipationFields fields, CancellationToken cancellationToken)
    {
        var orgId = await currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        // The row is loaded with tracking, so the changes Apply makes are what SaveChanges writes.
        var participation = await Set.FirstOrDefaultAsync(p => p.Id == id && p.OrganizationId == orgId, cancellationToken);
        if (participation is null)
            return Result.NotFound();
        // The same checks as create run against the row's organization. A null owner id skips the
        // owner check and is handed to SetOwner as is.
        var check = await CheckAsync(participation.OrganizationId, fields, cancellationToken);
        if (!check.IsSuccess)
            return check;
        Apply(participation, fields);
        await db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    protected async Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken)
    {
        var orgId = await currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        var participation = await Set.FirstOrDefaultAsync(p => p.Id == id && p.OrganizationId == orgId, cancellationToken);
        if (participation is null)
            return Result.NotFound();
        // Counts rows in every mapped table with a single-column foreign key to this participation
        // type. Any such row gives Conflict, and nothing is removed.
        if (await ReferenceCounter.CountAsync<T>(db, id, cancellationToken) > 0)
            return Result.Conflict($"{OwnerLabel} participation cannot be deleted because it is in use.");
        Set.Remove(participation);
        await db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>Dates and enums are checked first (Invalid), then that the owner, payer and plan are the organization's (NotFound).</summary>
    private async Task<Result> CheckAsync(Guid orgId, IParticipationFields f, CancellationToken cancellationToken)
    {
        var errors = new List<string>();
        // Only the date parts are compared, so two values on the same day pass; an open end skips
        // the check.
        if (f.EffectiveFrom is { } start && f.EffectiveTo is { } end && end.Date < start.Date)
            errors.Add("Effective to date must be on or after the effective from date.");
        // IsDefined catches values cast from numbers that name no member. All three checks run
        // before any database call, so their errors come back together as Invalid.
        if (!Enum.IsDefined(f.ParticipationStatus)) errors.Add("Participation status is not valid.");
        if (!Enum.IsDefined(f.Source)) errors.Add("Source is not valid.");
        if (errors.Count > 0)
            return Result.Invalid(errors.ToValidationErrors());
        // A null owner id is not looked up; a given one must be among the organization's owners.
        if (f.OwnerId is { } ownerId && !await Owners(orgId).AnyAsync(id => id == ownerId, cancellationToken))
            return Result.NotFound($"{OwnerLabel} not found.");
        if (!await db.Payers.AnyAsync(p => p.Id == f.PayerId && p.OrganizationId == orgId, cancellationToken))
            return Result.NotFound("Payer not found.");
        if (f.PlanId is { } planId)
        {
            // Only the plan's payer id is read, which is enough to compare it with the requested
            // payer.
            var plan = await db.Plans.Where(p => p.Id == planId && p.OrganizationId == orgId).Select(p => new { p.PayerId }).FirstOrDefaultAsync(cancellationToken);
            if (plan is null)
                return Result.NotFound("Plan not found.");
            // A plan with no payer is accepted for any payer. A plan tied to a different payer is
            // Invalid rather than NotFound.
            if (plan.PayerId is { } payerOfPlan && payerOfPlan != f.PayerId)
                return Result.Invalid(new ValidationError { ErrorMessage = "The plan belongs to another payer." });
        }
        return Result.Success();
    }

    /// <summary>
    /// Copies every field and drops the time from the effective dates. Add and update both use it,
    /// and it returns the same instance so AddAsync can collect it.
    /// </summary>
    private T Apply(T p, IParticipationFields f)
    {
        SetOwner(p, f.OwnerId);
        p.PayerId = f.PayerId;
        p.PlanId = f.PlanId;
        p.ParticipationStatus = f.ParticipationStatus;
        p.EffectiveFrom = f.EffectiveFrom?.Date;
        p.EffectiveTo = f.EffectiveTo?.Date;
        p.Source = f.Source;
        p.IsActive = f.IsActive;
        return p;
    }

    public IReadOnlyList<string> Columns => ImportColumns;

    public static IReadOnlyList<string> ImportColumns { get; } =
        ["Provider NPI", "Payer Name", "Plan Name", "Participation Status", "Effective From", "Effective To", "Source", "Is Active"];

    /// <summary>
    /// Provider sheet rows: the provider by NPI, the payer and plan by name. Every row is checked as a
    /// create is, and all are saved only when none is at fault.
    /// </summary>
    public async Task<BulkImportResult> ImportAsync(Guid organizationId, IReadOnlyList<ImportRow> rows, CancellationToken cancellationToken)
    {
        // Rows are read one by one, with database lookups per row. A row's errors are gathered
        // into one message, and the fields of error-free rows are kept for saving.
        var result = new BulkImportResult();
        var valid = new List<IParticipationFields>();
        foreach (var row in rows)
        {
            var errors = new List<string>();
            Guid? providerId = null;
            var npi = row.Get("Provider NPI");
            // Provider NPI is required and must match a provider of this organization.
            if (npi.Length > 0)
            {
                providerId = await db.EntityProviders.Where(p => p.OrganizationId == organizationId && p.Npi == npi).Select(p => (Guid?)p.Id).FirstOrDefaultAsync(cancellationToken);
                if (providerId is null) errors.Add($"Provider with NPI '{npi}' not found");
            }
            else errors.Add("Provider NPI is required");
            // The payer name is matched case-insensitively by lower-casing both sides.
            var payerName = row.Get("Payer Name").ToLower();
            var payerId = await db.Payers.Where(p => p.OrganizationId == organizationId && p.PayerName.ToLower() == payerName).Select(p => (Guid?)p.Id).FirstOrDefaultAsync(cancellationToken);
            if (payerId is null) errors.Add($"Payer '{row.Get("Payer Name")}' not found");
            Guid? planId = null;
            var planName = row.Get("Plan Name").ToLower();
            // Plan is optional and is looked up only when the payer was found. A plan of that
            // payer and a plan with no payer both match.
            if (planName.Length > 0 && payerId is not null)
            {
                planId = await db.Plans.Where(p => p.OrganizationId == organizationId && p.PlanName.ToLower() == planName && (p.PayerId == payerId || p.PayerId == null))
                    .Select(p => (Guid?)p.Id).FirstOrDefaultAsync(cancellationToken);
                if (planId is null) errors.Add($"Plan '{row.Get("Plan Name")}' not found for the payer");
            }
            if (!EntityRules.TryEnum<ParticipationStatus>(row.Get("Participation Status"), out var status))
                errors.Add($"Participation Status must be one of {string.Join(", ", Enum.GetNames<ParticipationStatus>())}");
            // A blank Source keeps Import; a non-blank one must parse.
            var source = ParticipationSource.Import;
            if (row.Get("Source").Length > 0 && !EntityRules.TryEnum(row.Get("Source"), out source))
                errors.Add($"Source must be one of {string.Join(", ", Enum.GetNames<ParticipationSource>())}");
            var active = EntityRules.ParseActive(row.Get("Is Active"));
            if (active is null) errors.Add("Is Active must be Yes or No");
            // Fields are built even for rows with errors, but such rows never reach valid, so
            // those values are not saved. Both Date calls may add errors, From before To.
            var fields = new ParticipationFields(providerId, payerId ?? Guid.Empty, planId, status,
                Date(row, "Effective From", errors), Date(row, "Effective To", errors), source, active ?? true);
            // Database checks run only on rows that parsed cleanly. Their messages lose the
            // trailing period so the row line ends with one: "Plan not found." becomes "Row 5:
            // Plan not found."
            if (errors.Count == 0)
            {
                var check = await CheckAsync(organizationId, fields, cancellationToken);
                errors.AddRange(check.Errors.Concat(check.ValidationErrors.Select(e => e.ErrorMessage)).Select(e => e.TrimEnd('.')));
            }
            if (errors.Count > 0) result.Errors.Add($"Row {row.RowNumber}: {string.Join("; ", errors)}.");
            else valid.Add(fields);
        }
        // Any faulty row stops the import before anything is saved.
        if (result.Errors.Count > 0)
            return result;
        // AddAsync checks each row again and saves them all in one SaveChanges. RowsImported is
        // the row count only when that succeeds.
        var saved = await AddAsync(organizationId, valid, cancellationToken);
        return new BulkImportResult { Success = saved.IsSuccess, RowsImported = saved.IsSuccess ? valid.Count : 0 };
    }

    /// <summary>
    /// A blank cell gives null without an error. Text that does not parse with the invariant
    /// culture adds an error and gives null, and a parsed value loses its time.
    /// </summary>
    private static DateTime? Date(ImportRow row, string column, List<string> errors)
    {
        var text = row.Get(column);
        if (text.Length == 0) return null;
        if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value)) return value.Date;
        errors.Add($"{column} must be a date");
        return null;
    }
}
