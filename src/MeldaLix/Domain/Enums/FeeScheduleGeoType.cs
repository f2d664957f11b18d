namespace MeldaLix.Domain.Enums;

/// <summary>Geography a schedule covers; a higher value is more specific and wins in selection.</summary>
public enum FeeScheduleGeoType
{
    National = 0,
    State = 1,
    Locality = 2,
    Zip = 3
}
