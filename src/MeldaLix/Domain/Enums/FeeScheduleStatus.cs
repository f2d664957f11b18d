/*
 * Fee schedule status; Inactive is 0, so an unset status reads inactive.
 */
namespace MeldaLix.Domain.Enums;

public enum FeeScheduleStatus
{
    Inactive = 0,
    Active = 1
}
