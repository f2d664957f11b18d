/*
 * Modifier kind, Pricing or Informational, serialized to JSON as its name.
 */
using System.Text.Json.Serialization;

namespace MeldaLix.Domain.Enums;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ModifierType
{
    Pricing,
    Informational
}
