/*
 * Updates a plan in place. It loads the plan by Id and the command's OrganizationId, runs
 * PlanWriter.CheckAsync, overwrites every field with PlanWriter.Apply and saves.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Plans.Models;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Plans.Commands.UpdatePlan;

/// <summary>
/// Unlike CreatePlanCommand, Status comes before OrganizationId here, so positional callers must
/// follow this order.
/// </summary>
public record UpdatePlanCommand(
    Guid Id, Guid? PayerId, string PlanName, string? State, string? Aliases, string? PlanIdPrefix, PlanCategory? PlanCategory,
    string? PlanType, string? PlanProduct, string? PlanFunding, bool? OonBenefits, decimal? TypicalCopay,
    decimal? PlanResponsibilityPct, decimal? PatientResponsibilityPct, decimal? TypicalDeductible, decimal? OopMax,
    bool? NsaEligible, string? NsaCategory, int? TimelyFilingInitialDays, int? TimelyFilingResubmissionDays,
    int? TimelyFilingAppealDays, PayerStatus Status, Guid OrganizationId) : IRequest<Result>, IPlanFields;

public class UpdatePlanCommandHandler(IApplicationDbContext db) : IRequestHandler<UpdatePlanCommand, Result>
{
    public async Task<Result> Handle(UpdatePlanCommand request, CancellationToken cancellationToken)
    {
        // The plan is looked up before the field check, so a missing plan gives NotFound even when
        // the fields are also invalid.
        var plan = await db.Plans.FirstOrDefaultAsync(p => p.Id == request.Id && p.OrganizationId == request.OrganizationId, cancellationToken);
        if (plan is null)
            return Result.NotFound();
        var check = await PlanWriter.CheckAsync(db, request.OrganizationId, request, cancellationToken);
        // The check result is passed back as is: either Invalid with the field errors, or NotFound
        // for a payer outside the organization.
        if (!check.IsSuccess)
            return check;
        // Apply writes every field, nulls included, so an optional field left empty in the command
        // clears the stored value.
        PlanWriter.Apply(plan, request);
        await db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
