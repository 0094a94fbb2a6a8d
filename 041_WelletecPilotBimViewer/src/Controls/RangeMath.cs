using System;

namespace Welletec.Pilot.BimViewer.Controls
{
    /// <summary>
    /// Arithmetic on a range of values that the colour legend and its settings share.
    /// </summary>
    public static class RangeMath
    {
        public static bool IsFinite(double value) => !double.IsNaN(value) && !double.IsInfinity(value);

        public static double Clamp(double value, double minimum, double maximum)
            => value < minimum ? minimum : value > maximum ? maximum : value;

        /// <summary>
        /// Where the value lies between minimum (0) and maximum (1); an empty range gives 0.
        /// </summary>
        public static double Normalize(double value, double minimum, double maximum)
            => maximum > minimum ? (value - minimum) / (maximum - minimum) : 0;

        /// <summary>
        /// The value at position t between from (0) and to (1).
        /// </summary>
        public static double Lerp(double from, double to, double t) => from + (to - from) * t;
    }
}
