/*
 * Fee schedule applied, serialized in JSON by member name rather than number.
 */
using System.Text.Json.Serialization;

namespace MeldaLix.Domain.Enums;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ApplicabilityFeeScheduleApplied
{
    Contracted,
    Medicare,
    Medicaid,
    UsualAndCustomary
}
