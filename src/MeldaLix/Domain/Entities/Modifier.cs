/*
 * Holds a billing modifier code with its description and type. The unique index allows each
 * modifier code once per organization.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Domain.Entities;

[Index(nameof(OrganizationId), nameof(ModifierCode), IsUnique = true)]
public class Modifier : CodeSetEntity
{
    public string ModifierCode { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public ModifierType ModifierType { get; set; }
}
