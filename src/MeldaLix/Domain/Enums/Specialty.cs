/*
 * Medical specialties numbered 1 through 11, with Other fixed at 99; zero matches no member.
 */
namespace MeldaLix.Domain.Enums;

public enum Specialty
{
    FamilyMedicine = 1,
    InternalMedicine = 2,
    Pediatrics = 3,
    Cardiology = 4,
    Dermatology = 5,
    Orthopedics = 6,
    Radiology = 7,
    Psychiatry = 8,
    Neurology = 9,
    GeneralSurgery = 10,
    Anesthesiology = 11,
    Other = 99
}
