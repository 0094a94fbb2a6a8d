/*
 * Converts lengths and volumes between units and rounds the result to a chosen number of decimals.
 * Both methods divide by the source unit's factor to reach millimetres and multiply by the target
 * unit's factor, and the volume method cubes both factors.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils.Tools
{
    public static class MeasurementUnitsConverter
    {
        /// <summary>
        /// Each factor is how many of that unit make one millimetre, so millimetres are the common
        /// base.
        /// </summary>
        private static readonly Dictionary<LengthMeasurementUnit, double> MeasurementUnitsConversions = new Dictionary<LengthMeasurementUnit, double>()
        {
            { LengthMeasurementUnit.Millimeter, 1 },
            { LengthMeasurementUnit.Centimeter, 0.1 },
            { LengthMeasurementUnit.Meter, 0.001 },
            { LengthMeasurementUnit.Kilometer, 0.000001 },
            { LengthMeasurementUnit.Inch, 0.0393701 },
            { LengthMeasurementUnit.Foot, 0.00328084 },
            { LengthMeasurementUnit.Mile, 0.00000062137 },
        };

        private static readonly Dictionary<MeasurementToolsPrecision, int> MeasurementPrecisionsConversions = new Dictionary<MeasurementToolsPrecision, int>
        {
            { MeasurementToolsPrecision.One, 0 }, 
            { MeasurementToolsPrecision.Tenth, 1 },
            { MeasurementToolsPrecision.Hundredth, 2 },
            { MeasurementToolsPrecision.Thousandth, 3 }
        };

        public static double ConvertCubicMeasurementUnitsWithPrecision(double value, LengthMeasurementUnit fromUnit, LengthMeasurementUnit toUnit, MeasurementToolsPrecision precision)
        {
            // For example, 2 cubic metres to cubic centimetres gives 2 / 0.001^3 * 0.1^3 =
            // 2,000,000, and a unit or precision that is not in the tables throws
            // KeyNotFoundException.
            return Math.Round(value / Math.Pow(MeasurementUnitsConversions[fromUnit], 3) * Math.Pow(MeasurementUnitsConversions[toUnit], 3), MeasurementPrecisionsConversions[precision], MidpointRounding.AwayFromZero);
        }

        public static double ConvertMeasurementUnitsWithPrecision(double value, LengthMeasurementUnit fromUnit, LengthMeasurementUnit toUnit, MeasurementToolsPrecision precision)
        {
            // For example, 1234 mm to metres at Tenth gives 1234 / 1 * 0.001 = 1.234, which rounds
            // to 1.2, and because midpoints round away from zero, 1.25 becomes 1.3.
            return Math.Round(value / MeasurementUnitsConversions[fromUnit] * MeasurementUnitsConversions[toUnit], MeasurementPrecisionsConversions[precision], MidpointRounding.AwayFromZero);
        }
    }
}
