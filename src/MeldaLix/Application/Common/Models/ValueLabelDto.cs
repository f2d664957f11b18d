namespace MeldaLix.Application.Common.Models;

/// <summary>One dropdown entry; Value is the enum value (serialized as the enum is) or the stored string.</summary>
public record ValueLabelDto(object Value, string Label);
