/*
 * Entity types numbered 1 to 5; zero matches no named member.
 */
namespace MeldaLix.Domain.Enums;

public enum EntityType
{
    SoloPractice = 1,
    GroupPractice = 2,
    Hospital = 3,
    StateLicensedFacility = 4,
    Other = 5
}
