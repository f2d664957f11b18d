/*
 * Active at 1 or Suspended; sign-in refuses any status other than Active.
 */
namespace MeldaLix.Domain.Enums;

public enum UserStatus
{
    Active = 1,
    Suspended = 2
}
