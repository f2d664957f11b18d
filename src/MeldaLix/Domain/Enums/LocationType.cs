/*
 * Location types numbered 1 to 5, Other last; zero is unnamed.
 */
namespace MeldaLix.Domain.Enums;

public enum LocationType
{
    Office = 1,
    Clinic = 2,
    Hospital = 3,
    Telehealth = 4,
    Other = 5
}
