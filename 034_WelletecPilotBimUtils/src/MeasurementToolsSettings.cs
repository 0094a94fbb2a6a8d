/*
 * Holds one unit and one precision for each of length, square and angle measurements; the class is
 * marked Serializable, and a new instance has every enum at its zero value.
 */
using System;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// Units and precision of the viewer's measurement tools.
    /// </summary>
    [Serializable]
    public class MeasurementToolsSettings
    {
        public LengthMeasurementUnit LengthUnit { get; set; }

        public MeasurementToolsPrecision LengthPrecision { get; set; }

        public SquareMeasurementUnit SquareUnit { get; set; }

        public MeasurementToolsPrecision SquarePrecision { get; set; }

        public AngleMeasurementUnit AngleUnit { get; set; }

        public MeasurementToolsPrecision AnglePrecision { get; set; }
    }
}
