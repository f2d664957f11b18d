namespace MeldaLix.Domain.Enums;

/// <summary>Which rates give a claim line's expected amount in an AR analysis.</summary>
public enum FeeScheduleApplicationMode
{
    EntityFeeSchedules = 1,
    CustomFeeSchedule = 2,
    BilledCharges = 3
}
