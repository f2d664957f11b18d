/*
 * Billing type; Professional is 0, so an unset value defaults to Professional.
 */
namespace MeldaLix.Domain.Enums;

public enum BillingType
{
    Professional = 0,
    Institutional = 1
}
