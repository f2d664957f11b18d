/*
 * ZIP geography families; Inpatient is 0, so an unset value means Inpatient.
 */
namespace MeldaLix.Domain.Enums;

public enum ZipGeoFsCategory
{
    Inpatient = 0,
    Outpatient = 1,
    Clinical = 2
}
