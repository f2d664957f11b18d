/*
 * Holds an insurance plan's names, category, cost-sharing figures, NSA eligibility and timely
 * filing limits. Most fields are nullable, so an unknown value stays null instead of becoming
 * zero.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>An insurance plan of an organization, linked to at most one payer.</summary>
public class Plan : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    /// <summary>
    /// This is nullable, so a plan can exist without a payer. The Payer property is the navigation
    /// for the link.
    /// </summary>
    public Guid? PayerId { get; set; }
    public Payer? Payer { get; set; }
    public string PlanName { get; set; } = string.Empty;
    public string? State { get; set; }
    public string? Aliases { get; set; }
    public string? PlanIdPrefix { get; set; }
    public PlanCategory? PlanCategory { get; set; }
    public string? PlanType { get; set; }
    public string? PlanProduct { get; set; }
    public string? PlanFunding { get; set; }
    public bool? OonBenefits { get; set; }
    public decimal? TypicalCopay { get; set; }
    public decimal? PlanResponsibilityPct { get; set; }
    public decimal? PatientResponsibilityPct { get; set; }
    public decimal? TypicalDeductible { get; set; }
    public decimal? OopMax { get; set; }
    public bool? NsaEligible { get; set; }
    public string? NsaCategory { get; set; }
    /// <summary>
    /// The timely filing limits are whole days, one each for the initial claim, a resubmission and
    /// an appeal.
    /// </summary>
    public int? TimelyFilingInitialDays { get; set; }
    public int? TimelyFilingResubmissionDays { get; set; }
    public int? TimelyFilingAppealDays { get; set; }
    public PayerStatus Status { get; set; }
}
