/*
 * Bodies that create and update a plan (insurance); only the plan name is required.
 */
using MeldaLix.Domain.Enums;

namespace MeldaLix.Api.Controllers;

public record CreatePlanRequest
{
    public Guid? PayerId { get; init; }
    public string PlanName { get; init; } = string.Empty;
    public string? State { get; init; }
    public string? Aliases { get; init; }
    public string? PlanIdPrefix { get; init; }
    public PlanCategory? PlanCategory { get; init; }
    public string? PlanType { get; init; }
    public string? PlanProduct { get; init; }
    public string? PlanFunding { get; init; }
    public bool? OonBenefits { get; init; }
    public decimal? TypicalCopay { get; init; }
    public decimal? PlanResponsibilityPct { get; init; }
    public decimal? PatientResponsibilityPct { get; init; }
    public decimal? TypicalDeductible { get; init; }
    public decimal? OopMax { get; init; }
    public bool? NsaEligible { get; init; }
    public string? NsaCategory { get; init; }
    public int? TimelyFilingInitialDays { get; init; }
    public int? TimelyFilingResubmissionDays { get; init; }
    public int? TimelyFilingAppealDays { get; init; }
    public PayerStatus? Status { get; init; }
}

/// <summary>As create, but the status is not nullable (an omitted one is Active).</summary>
public record UpdatePlanRequest : CreatePlanRequest
{
    public new PayerStatus Status { get; init; }
}
