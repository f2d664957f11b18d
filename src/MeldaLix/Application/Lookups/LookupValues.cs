/*
 * Turns enums and fixed string sets into value/label lists, and provides a base handler that
 * answers a lookup query with such a list, supplied when the handler is constructed.
 */
using System.Text.RegularExpressions;
using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.Lookups;

public static class LookupValues
{
    /// <summary>
    /// Each enum member becomes a value paired with its name split at case changes by Label.
    /// </summary>
    public static List<ValueLabelDto> Of<TEnum>() where TEnum : struct, Enum =>
        Enum.GetValues<TEnum>().Select(v => new ValueLabelDto(v, Label(v.ToString()))).ToList();

    /// <summary>
    /// For strings, the value also serves as its own label.
    /// </summary>
    public static List<ValueLabelDto> Of(params string[] values) => values.Select(v => new ValueLabelDto(v, v)).ToList();

    /// <summary>"MedicareAdvantage" -> "Medicare Advantage".</summary>
    public static string Label(string name) => Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ");
}

/// <summary>Answers a fixed list (an enum's members or the strings a stored field takes).</summary>
public abstract class ValueListHandler<TQuery>(List<ValueLabelDto> items) : IRequestHandler<TQuery, List<ValueLabelDto>>
    where TQuery : IRequest<List<ValueLabelDto>>
{
    /// <summary>
    /// The same list instance passed to the constructor is returned on every call.
    /// </summary>
    public Task<List<ValueLabelDto>> Handle(TQuery request, CancellationToken cancellationToken) => Task.FromResult(items);
}
