/*
 * Participation sources numbered 1 to 3; a zero value matches no member.
 */
namespace MeldaLix.Domain.Enums;

public enum ParticipationSource
{
    Manual = 1,
    Import = 2,
    Contract = 3
}
