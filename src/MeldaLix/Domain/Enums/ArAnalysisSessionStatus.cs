/*
 * AR analysis session states numbered from 1; a zero value matches none.
 */
namespace MeldaLix.Domain.Enums;

public enum ArAnalysisSessionStatus
{
    Draft = 1,
    InProgress = 2,
    Completed = 3,
    Failed = 4
}
