/*
 * Participation states numbered 1 to 4; a zero value matches no member.
 */
namespace MeldaLix.Domain.Enums;

public enum ParticipationStatus
{
    InNetwork = 1,
    OutOfNetwork = 2,
    Pending = 3,
    Terminated = 4
}
