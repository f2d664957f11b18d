/*
 * Creates a plan in the organization the command names. PlanWriter.CheckAsync validates the fields
 * and the optional payer. PlanWriter.Apply then copies the fields onto a new Plan, which is added
 * and saved, and its Id is returned.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Plans.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Plans.Commands.CreatePlan;

/// <summary>
/// The record implements IPlanFields, so PlanWriter and the Plans importer can use it as a plain
/// field carrier.
/// </summary>
public record CreatePlanCommand(
    Guid? PayerId, string PlanName, string? State, string? Aliases, string? PlanIdPrefix, PlanCategory? PlanCategory,
    string? PlanType, string? PlanProduct, string? PlanFunding, bool? OonBenefits, decimal? TypicalCopay,
    decimal? PlanResponsibilityPct, decimal? PatientResponsibilityPct, decimal? TypicalDeductible, decimal? OopMax,
    bool? NsaEligible, string? NsaCategory, int? TimelyFilingInitialDays, int? TimelyFilingResubmissionDays,
    int? TimelyFilingAppealDays, Guid OrganizationId, PayerStatus Status) : IRequest<Result<Guid>>, IPlanFields;

public class CreatePlanCommandHandler(IApplicationDbContext db) : IRequestHandler<CreatePlanCommand, Result<Guid>>
{
    public async Task<Result<Guid>> Handle(CreatePlanCommand request, CancellationToken cancellationToken)
    {
        var check = await PlanWriter.CheckAsync(db, request.OrganizationId, request, cancellationToken);
        // NotFound is tested first because CheckAsync uses it for a payer outside the
        // organization. Any other failure is an Invalid result, whose errors are re-wrapped as
        // Result<Guid>.
        if (check.Status == ResultStatus.NotFound)
            return Result.NotFound();
        if (!check.IsSuccess)
            return Result.Invalid(check.ValidationErrors);
        // OrganizationId is set here because Apply never touches it.
        var plan = new Plan { OrganizationId = request.OrganizationId };
        PlanWriter.Apply(plan, request);
        db.Plans.Add(plan);
        await db.SaveChangesAsync(cancellationToken);
        // The Guid converts implicitly to a successful Result<Guid>.
        return plan.Id;
    }
}
