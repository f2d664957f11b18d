namespace MeldaLix.Domain.Enums;

/// <summary>Kind of fee schedule; a ZIP maps to geography per family (Inpatient, Outpatient incl. ASC, Clinical for the rest).</summary>
public enum FeeScheduleCategory
{
    Physician = 0,
    Anesthesia = 1,
    ClinicalLab = 2,
    Dmepos = 3,
    Asc = 4,
    Outpatient = 5,
    Inpatient = 6,
    UsualAndCustomary = 7
}
