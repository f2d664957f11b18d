/*
 * Holds the plan field rules shared by create, update and the Plans importer. Validate collects
 * every field error in one pass instead of stopping at the first. CheckAsync runs Validate and
 * then confirms that a given payer belongs to the organization. Apply copies all fields onto an
 * entity and relies on PlanName having passed Validate first, because it calls Trim on it.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Plans.Models;

/// <summary>The plan fields that create and update both carry.</summary>
public interface IPlanFields
{
    /// <summary>
    /// A null PayerId leaves the plan without a payer, and CheckAsync then skips the payer lookup.
    /// </summary>
    Guid? PayerId { get; }
    string PlanName { get; }
    string? State { get; }
    string? Aliases { get; }
    string? PlanIdPrefix { get; }
    PlanCategory? PlanCategory { get; }
    string? PlanType { get; }
    string? PlanProduct { get; }
    string? PlanFunding { get; }
    bool? OonBenefits { get; }
    decimal? TypicalCopay { get; }
    decimal? PlanResponsibilityPct { get; }
    decimal? PatientResponsibilityPct { get; }
    decimal? TypicalDeductible { get; }
    decimal? OopMax { get; }
    bool? NsaEligible { get; }
    string? NsaCategory { get; }
    int? TimelyFilingInitialDays { get; }
    int? TimelyFilingResubmissionDays { get; }
    int? TimelyFilingAppealDays { get; }
    PayerStatus Status { get; }
}

public static class PlanWriter
{
    /// <summary>
    /// Null optional values pass every rule because lifted comparisons with null are false. For
    /// example, TypicalCopay = null makes "null &lt; 0" false, and no error is added.
    /// </summary>
    public static List<ValidationError> Validate(IPlanFields f)
    {
        var errors = new List<ValidationError>();
        if (string.IsNullOrWhiteSpace(f.PlanName))
            errors.Add(new ValidationError("PlanName", "Plan name is required."));
        // Both ends are inclusive, so 0 and 100 pass while 100.5 fails. Both percentages report
        // under the single key ResponsibilityPct.
        if (f.PlanResponsibilityPct is < 0 or > 100 || f.PatientResponsibilityPct is < 0 or > 100)
            errors.Add(new ValidationError("ResponsibilityPct", "Responsibility percentages must be between 0 and 100."));
        // Zero is allowed. Only values below zero add the shared "Amounts" error.
        if (f.TypicalCopay < 0 || f.TypicalDeductible < 0 || f.OopMax < 0)
            errors.Add(new ValidationError("Amounts", "Amounts cannot be negative."));
        if (f.TimelyFilingInitialDays < 0 || f.TimelyFilingResubmissionDays < 0 || f.TimelyFilingAppealDays < 0)
            errors.Add(new ValidationError("TimelyFiling", "Timely filing days cannot be negative."));
        return errors;
    }

    /// <summary>Checks the fields and the payer (of the same organization); Invalid or NotFound, else Success.</summary>
    public static async Task<Result> CheckAsync(IApplicationDbContext db, Guid orgId, IPlanFields f, CancellationToken ct)
    {
        var errors = Validate(f);
        if (errors.Count > 0)
            return Result.Invalid(errors);
        // The payer must exist within orgId. A payer id from another organization gives NotFound,
        // the same as an unknown id.
        if (f.PayerId is { } payerId && !await db.Payers.AnyAsync(p => p.Id == payerId && p.OrganizationId == orgId, ct))
            return Result.NotFound();
        return Result.Success();
    }

    /// <summary>
    /// Every field is overwritten, including Status and nulls. Id and OrganizationId are left as
    /// they are. Only PlanName is trimmed; the other strings are stored unchanged.
    /// </summary>
    public static void Apply(Plan p, IPlanFields f)
    {
        p.PayerId = f.PayerId; p.PlanName = f.PlanName.Trim(); p.State = f.State; p.Aliases = f.Aliases; p.PlanIdPrefix = f.PlanIdPrefix;
        p.PlanCategory = f.PlanCategory; p.PlanType = f.PlanType; p.PlanProduct = f.PlanProduct; p.PlanFunding = f.PlanFunding;
        p.OonBenefits = f.OonBenefits; p.TypicalCopay = f.TypicalCopay; p.PlanResponsibilityPct = f.PlanResponsibilityPct;
        p.PatientResponsibilityPct = f.PatientResponsibilityPct; p.TypicalDeductible = f.TypicalDeductible; p.OopMax = f.OopMax;
        p.NsaEligible = f.NsaEligible; p.NsaCategory = f.NsaCategory; p.TimelyFilingInitialDays = f.TimelyFilingInitialDays;
        p.TimelyFilingResubmissionDays = f.TimelyFilingResubmissionDays; p.TimelyFilingAppealDays = f.TimelyFilingAppealDays; p.Status = f.Status;
    }
}
