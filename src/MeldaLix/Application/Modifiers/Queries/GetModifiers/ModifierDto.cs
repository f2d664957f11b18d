/*
 * The modifier response shape for both the list and the by-id queries: code, description and type
 * on top of CodeSetDto.
 */
using MeldaLix.Application.CodeSets;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Modifiers.Queries.GetModifiers;

public class ModifierDto : CodeSetDto
{
    public string ModifierCode { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public ModifierType ModifierType { get; set; }
}
