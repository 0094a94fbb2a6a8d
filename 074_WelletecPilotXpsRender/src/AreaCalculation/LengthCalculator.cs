using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using Welletec.Pilot.XpsRender.AreaCalculation.Measure;

namespace Welletec.Pilot.XpsRender.AreaCalculation
{
    /// <summary>
    /// Lengths of the measuring tools, in the chosen unit and scale, rounded and formatted to the
    /// chosen accuracy as AreaCalculator does for areas: the page distance times the unit's factor
    /// times the scale, halves away from zero, the accuracy's name as the format, invariant culture.
    /// </summary>
    public static class LengthCalculator
    {
        public static string CalculateLength(Point start, Point end, IMeasureSettings measureSettings)
        {
            return Format((end - start).Length, measureSettings);
        }

        /// <summary>
        /// The length of the polyline through the points, rounded once for the whole.
        /// </summary>
        public static string CalculateTotalLength(List<Point> points, IMeasureSettings measureSettings)
        {
            var length = 0.0;
            for (var i = 1; i < points.Count; i++)
            {
                length += (points[i] - points[i - 1]).Length;
            }
            return Format(length, measureSettings);
        }

        private static string Format(double length, IMeasureSettings measureSettings)
        {
            var accuracy = measureSettings.SelectedAccuracy;
            var result = Math.Round(length * measureSettings.SelectedMeasure.Value * measureSettings.SelectedScale.Value,
                accuracy.Value, MidpointRounding.AwayFromZero);
            return result.ToString(accuracy.Name, CultureInfo.InvariantCulture);
        }
    }
}
