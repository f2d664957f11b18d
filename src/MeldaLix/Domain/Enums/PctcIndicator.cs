/*
 * Each member's value is its indicator digit, so casting an integer code from 0 to 9 gives the
 * matching member.
 */
namespace MeldaLix.Domain.Enums;

/// <summary>CMS professional/technical component indicator (0-9).</summary>
public enum PctcIndicator
{
    PhysicianService = 0,
    DiagnosticTest = 1,
    ProfessionalOnly = 2,
    TechnicalOnly = 3,
    GlobalOnly = 4,
    IncidentTo = 5,
    LabInterpretation = 6,
    PhysicalTherapy = 7,
    PhysicianInterpretation = 8,
    NotApplicable = 9
}
