namespace MeldaLix.Domain.Enums;

/// <summary>Which claim lines a custom fee schedule's rates apply to.</summary>
public enum CustomFeeScheduleScope
{
    AllPayers = 1,
    CommercialOnly = 2
}
