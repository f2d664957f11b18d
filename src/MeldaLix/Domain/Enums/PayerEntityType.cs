/*
 * Payer entity types; Commercial is 0, so an unset value reads as Commercial.
 */
namespace MeldaLix.Domain.Enums;

public enum PayerEntityType
{
    Commercial = 0,
    Government = 1,
    WorkersCompensation = 2,
    AutoLiability = 3,
    Other = 4
}
