using System;
using System.Windows;

namespace Welletec.Pilot.XpsRender.AreaCalculation
{
    /// <summary>
    /// One triangle of the fan AreaCalculator splits a measured outline into.
    /// </summary>
    public class Triangle
    {
        public Point P1 { get; set; }

        public Point P2 { get; set; }

        public Point P3 { get; set; }

        /// <summary>
        /// The area, whatever the order of the corners (half the absolute cross product).
        /// </summary>
        public double GetArea()
        {
            return Math.Abs((P2.X - P1.X) * (P3.Y - P1.Y) - (P3.X - P1.X) * (P2.Y - P1.Y)) / 2;
        }
    }
}
