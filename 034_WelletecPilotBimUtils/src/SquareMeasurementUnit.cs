/*
 * Area units for measurement, from square millimeter to square mile.
 */
namespace Welletec.Pilot.BimUtils
{
    public enum SquareMeasurementUnit
    {
        SquareMillimeter,
        SquareCentimeter,
        SquareMeter,
        SquareKilometer,
        SquareInch,
        SquareFoot,
        SquareMile
    }
}
