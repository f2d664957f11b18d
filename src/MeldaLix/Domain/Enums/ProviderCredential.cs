/*
 * Provider credentials numbered 1 to 7, with Other set apart at 99.
 */
namespace MeldaLix.Domain.Enums;

public enum ProviderCredential
{
    MD = 1,
    DO = 2,
    NP = 3,
    PA = 4,
    DPM = 5,
    DC = 6,
    PT = 7,
    Other = 99
}
