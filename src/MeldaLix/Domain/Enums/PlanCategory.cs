/*
 * Plan categories from Commercial at 0 through Other at 7; the default is Commercial.
 */
namespace MeldaLix.Domain.Enums;

public enum PlanCategory
{
    Commercial = 0,
    Medicare = 1,
    MedicareAdvantage = 2,
    Medicaid = 3,
    ManagedMedicaid = 4,
    Tricare = 5,
    WorkersCompensation = 6,
    Other = 7
}
