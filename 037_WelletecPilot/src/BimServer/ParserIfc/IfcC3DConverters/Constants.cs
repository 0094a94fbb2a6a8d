using System;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters
{
    /// <summary>
    /// Numeric constants of the IFC to C3D converters.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// A full turn in radians; a revolution angle is capped at it.
        /// </summary>
        public const double TwoPi = 2 * Math.PI;
    }
}
