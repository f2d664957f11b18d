using System.Text.RegularExpressions;

namespace MeldaLix.Application;

/// <summary>A dropdown item: a code (Id), its display name and, for enums, the number the API takes.</summary>
public record ReferenceDataItemDto(string Id, string Name, int? Value = null)
{
    public static List<ReferenceDataItemDto> FromEnum<TEnum>() where TEnum : struct, Enum =>
        Enum.GetValues<TEnum>().Select(v => new ReferenceDataItemDto(v.ToString(), Spaced(v.ToString()), Convert.ToInt32(v))).ToList();

    public static List<ReferenceDataItemDto> FromNames(params string[] ids) => ids.Select(i => new ReferenceDataItemDto(i, Spaced(i))).ToList();

    private static string Spaced(string name) => Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])", " ");
}
