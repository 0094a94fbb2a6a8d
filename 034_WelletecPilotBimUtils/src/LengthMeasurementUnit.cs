/*
 * Length units for measurement, from millimeter to mile.
 */
namespace Welletec.Pilot.BimUtils
{
    public enum LengthMeasurementUnit
    {
        Millimeter,
        Centimeter,
        Meter,
        Kilometer,
        Inch,
        Foot,
        Mile
    }
}
