/*
 * Commercial in-network amount kinds; BillableCommercialIn is 0 and so the default.
 */
namespace MeldaLix.Domain.Enums;

public enum EntityFeeScheduleAmountKind
{
    BillableCommercialIn = 0,
    ExpectedCommercialIn = 1
}
