/*
 * Procedure code system, Cpt or Hcpcs, serialized to JSON as its name.
 */
using System.Text.Json.Serialization;

namespace MeldaLix.Domain.Enums;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum CptHcpcsCodeType
{
    Cpt,
    Hcpcs
}
