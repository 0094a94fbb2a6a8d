/*
 * Decimal precision choices for measurement tools, from whole units to thousandths.
 */
namespace Welletec.Pilot.BimUtils
{
    public enum MeasurementToolsPrecision
    {
        One,
        Tenth,
        Hundredth,
        Thousandth
    }
}
