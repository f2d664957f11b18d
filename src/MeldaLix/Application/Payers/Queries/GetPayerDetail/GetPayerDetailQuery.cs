/*
 * Returns one payer of the caller's organization with its contacts and plans as a flat DTO. The
 * handler gets the organization id from the current-organization provider and loads the payer and
 * its four collections without tracking. It then maps them to the shared item records. A payer
 * that is missing or belongs to another organization gives NotFound.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Payers.Models;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Payers.Queries.GetPayerDetail;

public record GetPayerDetailQuery(Guid Id) : IRequest<Result<PayerDetailDto>>;

public class PayerDetailDto
{
    public Guid PayerId { get; set; }
    public Guid OrganizationId { get; set; }
    public string PayerName { get; set; } = string.Empty;
    public string Aliases { get; set; } = string.Empty;
    public PayerEntityType EntityType { get; set; }
    /// <summary>
    /// Null when the payer has no insurance sub category.
    /// </summary>
    public PlanCategory? InsuranceSubCategory { get; set; }
    public PayerStatus Status { get; set; }
    public List<PayerAddressItem> Addresses { get; set; } = new();
    public List<PayerPhoneItem> PhoneNumbers { get; set; } = new();
    public List<PayerEmailItem> Emails { get; set; } = new();
    public List<PayerPlanItem> Plans { get; set; } = new();
    /// <summary>
    /// CreatedOn and UpdatedOn carry the entity's CreatedAt and UpdatedAt.
    /// </summary>
    public DateTime CreatedOn { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime? UpdatedOn { get; set; }
    public string? UpdatedBy { get; set; }
}

public class GetPayerDetailQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : IRequestHandler<GetPayerDetailQuery, Result<PayerDetailDto>>
{
    public async Task<Result<PayerDetailDto>> Handle(GetPayerDetailQuery request, CancellationToken cancellationToken)
    {
        var orgId = await currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        // AsSplitQuery loads each included collection with its own SQL query, so addresses,
        // phones, emails and plans are not joined into one row set that multiplies them.
        var p = await db.Payers.AsNoTracking().AsSplitQuery()
            .Include(x => x.Addresses).Include(x => x.PhoneNumbers).Include(x => x.Emails).Include(x => x.Plans)
            .FirstOrDefaultAsync(x => x.Id == request.Id && x.OrganizationId == orgId, cancellationToken);
        if (p is null)
            return Result.NotFound();
        // Plans are sorted by name here. Addresses, phones and emails keep the order they were
        // loaded in, since the query orders none of them.
        return new PayerDetailDto
        {
            PayerId = p.Id, OrganizationId = p.OrganizationId, PayerName = p.PayerName, Aliases = p.Aliases, EntityType = p.EntityType,
            InsuranceSubCategory = p.InsuranceSubCategory, Status = p.Status,
            Addresses = p.Addresses.Select(a => new PayerAddressItem(a.AddressLine1, a.AddressLine2, a.City, a.State, a.Zip, a.Label)).ToList(),
            PhoneNumbers = p.PhoneNumbers.Select(phone => new PayerPhoneItem(phone.PhoneNumber, phone.Label)).ToList(),
            Emails = p.Emails.Select(email => new PayerEmailItem(email.EmailAddress, email.Label)).ToList(),
            Plans = p.Plans.OrderBy(x => x.PlanName).Select(x => new PayerPlanItem(x.Id, x.PlanName, x.Status)).ToList(),
            CreatedOn = p.CreatedAt, CreatedBy = p.CreatedBy, UpdatedOn = p.UpdatedAt, UpdatedBy = p.UpdatedBy
        };
    }
}
