/*
 * Maps each length unit to its short sign, for example Meter gives "m" and Inch gives "in".
 */
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.Converters.MeasurementUnitsConverters
{
    public static class LengthMeasurementUnitToRepresentationString
    {
        /// <summary>
        /// The unit's short sign, as shown after a value.
        /// </summary>
        public static string ToShortLengthMeasurementUnitRepresentationString(this LengthMeasurementUnit unit)
        {
            switch (unit)
            {
                case LengthMeasurementUnit.Millimeter:
                    return "mm";
                case LengthMeasurementUnit.Centimeter:
                    return "cm";
                case LengthMeasurementUnit.Meter:
                    return "m";
                case LengthMeasurementUnit.Kilometer:
                    return "km";
                case LengthMeasurementUnit.Inch:
                    return "in";
                case LengthMeasurementUnit.Foot:
                    return "ft";
                case LengthMeasurementUnit.Mile:
                    return "mi";
                // Any value not listed, including an integer cast to the enum, gives an empty
                // string rather than null. Callers can therefore append the result without a null
                // check.
                default:
                    return string.Empty;
            }
        }
    }
}
