/*
 * Holds an organization's add-on CPT/HCPCS code, with its type, descriptions and optional
 * effective date range. The unique index allows each code once per organization.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Domain.Entities;

[Index(nameof(OrganizationId), nameof(Code), IsUnique = true)]
public class AddOnCode : CodeSetEntity
{
    public string Code { get; set; } = string.Empty;
    public CptHcpcsCodeType CodeType { get; set; }
    public string ShortDescription { get; set; } = string.Empty;
    public string? LongDescription { get; set; }
    public DateOnly? EffectiveStartDate { get; set; }
    public DateOnly? EffectiveEndDate { get; set; }
}
