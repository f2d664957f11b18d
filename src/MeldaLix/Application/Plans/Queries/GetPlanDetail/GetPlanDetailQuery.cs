/*
 * Returns one plan of the current organization as a PlanDetailDto. The Select projects directly in
 * the query, so only the listed columns and the payer's name are read, and nothing is tracked. A
 * missing id and a plan of another organization both give NotFound.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Plans.Queries.GetPlanDetail;

/// <summary>
/// Only the id is sent; the organization scope comes from ICurrentOrganizationIdProvider in the
/// handler.
/// </summary>
public record GetPlanDetailQuery(Guid Id) : IRequest<Result<PlanDetailDto>>;

/// <summary>
/// Carries every IPlanFields value plus the plan, organization and payer ids, the payer's name and
/// the audit fields.
/// </summary>
public class PlanDetailDto
{
    public Guid PlanId { get; set; }
    public Guid OrganizationId { get; set; }
    public Guid? PayerId { get; set; }
    public string? PayerName { get; set; }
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
    public int? TimelyFilingInitialDays { get; set; }
    public int? TimelyFilingResubmissionDays { get; set; }
    public int? TimelyFilingAppealDays { get; set; }
    public PayerStatus Status { get; set; }
    /// <summary>
    /// CreatedOn and UpdatedOn are filled from the entity's CreatedAt and UpdatedAt.
    /// </summary>
    public DateTime CreatedOn { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime? UpdatedOn { get; set; }
    public string? UpdatedBy { get; set; }
}

public class GetPlanDetailQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : IRequestHandler<GetPlanDetailQuery, Result<PlanDetailDto>>
{
    public async Task<Result<PlanDetailDto>> Handle(GetPlanDetailQuery request, CancellationToken cancellationToken)
    {
        var orgId = await currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        // The null test on Payer gives a null PayerName for plans without a payer instead of
        // failing the projection.
        var dto = await db.Plans.AsNoTracking().Where(p => p.Id == request.Id && p.OrganizationId == orgId)
            .Select(p => new PlanDetailDto
            {
                PlanId = p.Id, OrganizationId = p.OrganizationId, PayerId = p.PayerId, PayerName = p.Payer != null ? p.Payer.PayerName : null,
                PlanName = p.PlanName, State = p.State, Aliases = p.Aliases, PlanIdPrefix = p.PlanIdPrefix, PlanCategory = p.PlanCategory,
                PlanType = p.PlanType, PlanProduct = p.PlanProduct, PlanFunding = p.PlanFunding, OonBenefits = p.OonBenefits,
                TypicalCopay = p.TypicalCopay, PlanResponsibilityPct = p.PlanResponsibilityPct, PatientResponsibilityPct = p.PatientResponsibilityPct,
                TypicalDeductible = p.TypicalDeductible, OopMax = p.OopMax, NsaEligible = p.NsaEligible, NsaCategory = p.NsaCategory,
                TimelyFilingInitialDays = p.TimelyFilingInitialDays, TimelyFilingResubmissionDays = p.TimelyFilingResubmissionDays,
                TimelyFilingAppealDays = p.TimelyFilingAppealDays, Status = p.Status,
                CreatedOn = p.CreatedAt, CreatedBy = p.CreatedBy, UpdatedOn = p.UpdatedAt, UpdatedBy = p.UpdatedBy
            }).FirstOrDefaultAsync(cancellationToken);
        // A found DTO converts implicitly to a successful result.
        return dto is null ? Result.NotFound() : dto;
    }
}
