/*
 * Holds an organization's NDC code with its description, optional package size and unit of
 * measure, and an effective date range. Each code value is unique within an organization.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Domain.Entities;

[Index(nameof(OrganizationId), nameof(NdcCodeValue), IsUnique = true)]
public class NdcCode : CodeSetEntity
{
    public string NdcCodeValue { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string? PackageSize { get; set; }
    public string? UnitOfMeasure { get; set; }
    public DateOnly? EffectiveStartDate { get; set; }
    public DateOnly? EffectiveEndDate { get; set; }
}
