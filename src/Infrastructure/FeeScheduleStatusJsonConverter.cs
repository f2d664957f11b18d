/*
 * Converts FeeScheduleStatus to and from JSON as a boolean, true for Active and false for anything
 * else, while reading accepts booleans, numbers, numeric or boolean strings and enum names. The
 * nullable converter delegates to the non-nullable one after turning null tokens and blank strings
 * into null instead of Active.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Api.Infrastructure;

public class FeeScheduleStatusJsonConverter : JsonConverter<FeeScheduleStatus>
{
    public override FeeScheduleStatus Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
            switch (reader.TokenType)
            {
            case JsonTokenType.True:
                return FeeScheduleStatus.Active;

            case JsonTokenType.False:
                return FeeScheduleStatus.Inactive;

            // Numbers are cast directly to the enum by their underlying value.
            case JsonTokenType.Number:
                return (FeeScheduleStatus)reader.GetInt32();

            // String forms are tried in order: "true" or "false" via bool parsing, then integer
            // text, then a case-insensitive enum name, so "inactive" reads as Inactive and "1" is
            // cast like a number.
            case JsonTokenType.String:
                {
                    var raw = reader.GetString();
                    // Blank strings read as Active, matching the null-token case.
                    if (string.IsNullOrWhiteSpace(raw))
                        return FeeScheduleStatus.Active;

                    if (bool.TryParse(raw, out var boolValue))
                        return boolValue ? FeeScheduleStatus.Active : FeeScheduleStatus.Inactive;

                    if (int.TryParse(raw, out var intValue))
                        return (FeeScheduleStatus)intValue;

                    if (Enum.TryParse<FeeScheduleStatus>(raw, true, out var enumValue))
                        return enumValue;

                    throw new JsonException($"Unrecognized FeeScheduleStatus value: '{raw}'.");
                    }

                case JsonTokenType.Null:
                    return FeeScheduleStatus.Active;

                default:
                    throw new JsonException($"Unexpected token {reader.TokenType} for FeeScheduleStatus.");
            }
    }

    public override void Write(Utf8JsonWriter writer, FeeScheduleStatus value, JsonSerializerOptions options)
    {
            // Every value other than Active writes false, so a status that is written and read
            // back becomes either Active or Inactive.
            writer.WriteBooleanValue(value == FeeScheduleStatus.Active);
    }
}

public class NullableFeeScheduleStatusJsonConverter : JsonConverter<FeeScheduleStatus?>
{
    private static readonly FeeScheduleStatusJsonConverter Inner = new();

    public override FeeScheduleStatus? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // This is checked before delegating because the inner converter maps null to Active.
        if (reader.TokenType == JsonTokenType.Null)
            return null;

        if (reader.TokenType == JsonTokenType.String)
        {
            var raw = reader.GetString();
            if (string.IsNullOrWhiteSpace(raw))
                return null;
        }

        return Inner.Read(ref reader, typeof(FeeScheduleStatus), options);
    }

    public override void Write(Utf8JsonWriter writer, FeeScheduleStatus? value, JsonSerializerOptions options)
    {
        if (value.HasValue)
        {
            writer.WriteBooleanValue(value.Value == FeeScheduleStatus.Active);
            return;
        }

        writer.WriteNullValue();
    }
}
