/*
 * Computes the area of a polygon whose vertices are ThumbEx controls by fanning triangles out from
 * the first vertex, then scales, rounds and formats that area as a string and stores an average
 * vertex position in MassCenter. Each triangle is put in a positive or a negative list, and both
 * lists are cleared at the start of every call, so nothing carries over between calls.
 */
using System.Windows;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using Welletec.Pilot.XpsRender.AreaCalculation.Measure;

namespace Welletec.Pilot.XpsRender.AreaCalculation
{
    /// <summary>
    /// Основные расчеты
    /// </summary>
    public class AreaCalculator
    {
        /// <summary>
        /// Центр масс фигуры или точка где она вычисляется
        /// </summary> 
        public Point MassCenter { get; private set; }

        private List<Triangle> PositiveTriagles { get; set; }

        private List<Triangle> NegativeTriagles { get; set; }       
        
        public AreaCalculator()
        {
            PositiveTriagles = new List<Triangle>();
            NegativeTriagles = new List<Triangle>();
        }
        /// <summary>
        /// Метод вычисления площади
        /// </summary>
        /// <param name="points">Список опорных точек фигуры</param> 
        /// <param name="measureSettings">Настройки измерения</param> 
        public string CalculateArea(List<ThumbEx> points, IMeasureSettings measureSettings)
        {
            PositiveTriagles.Clear();
            NegativeTriagles.Clear();
            // With n points this builds n-2 triangles (point 0, point i+1, point i+2); with fewer
            // than three points the loop does not run and the area is 0.
            for (int i = 0; i < points.Count - 2; i++)
            {
                Point endPoint = new Point(points[i + 2].CenterX, points[i + 2].CenterY);
                Triangle temp = new Triangle
                {
                    P1 = new Point(points[0].CenterX, points[0].CenterY),
                    P2 = new Point(points[i + 1].CenterX, points[i + 1].CenterY), 
                    P3 = endPoint
                };
                // The new vertex is tested against subtracted triangles first: inside one, the
                // triangle is added back; otherwise, inside an added one, it is subtracted;
                // otherwise it is added.
                if (NegativeTriagles.Any(t => IsTriagleContains(t, endPoint)))
                {
                    PositiveTriagles.Add(temp);
                }
                else if (PositiveTriagles.Any(t => IsTriagleContains(t, endPoint)))
                {
                    NegativeTriagles.Add(temp);
                }
                else
                {
                    PositiveTriagles.Add(temp);
                }
            }
            double area = PositiveTriagles.Sum(p => p.GetArea()) - NegativeTriagles.Sum(p => p.GetArea());
            double centerX = 0, centerY = 0;
            foreach (var point in points)
            {
                // MassCenter averages the controls' Canvas left and top positions, not the CenterX
                // and CenterY used for the area.
                centerX += Canvas.GetLeft(point);
                centerY += Canvas.GetTop(point);
            }
            // With an empty list both sums are 0 and 0/0 gives NaN coordinates.
            centerX /= points.Count;
            centerY /= points.Count;
            MassCenter = new Point(centerX, centerY);
            var currentSelectMeasure = measureSettings.SelectedMeasure;
            var currentSelectScale = measureSettings.SelectedScale;
            var currentSelectAccuracy = measureSettings.SelectedAccuracy;
            // Accuracy.Value is the number of decimals, with midpoints rounded away from zero, and
            // Accuracy.Name is used as the numeric format string.
            var result = Math.Round(area * currentSelectMeasure.Value * currentSelectScale.Value, currentSelectAccuracy.Value, MidpointRounding.AwayFromZero);
            return result.ToString(currentSelectAccuracy.Name, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Метод проверки вхождения точки внутрь треугольника
        /// </summary>
        /// <param name="t">Треугольник</param>
        /// <param name="p">Точка</param>         
        private bool IsTriagleContains(Triangle t, Point p)
        {
            double x = p.X;
            double y = p.Y;

            double x1 = t.P1.X;
            double x2 = t.P2.X;
            double x3 = t.P3.X;

            double y1 = t.P1.Y;
            double y2 = t.P2.Y;
            double y3 = t.P3.Y;

            // Each value is a cross product of p against one edge; for triangle (0,0),(2,0),(0,2)
            // and p=(0.5,0.5) they are 1, 2 and 1.
            double v1 = (x1 - x) * (y2 - y1) - (x2 - x1) * (y1 - y);
            double v2 = (x2 - x) * (y3 - y2) - (x3 - x2) * (y2 - y);
            double v3 = (x3 - x) * (y1 - y3) - (x1 - x3) * (y3 - y);
            // The point counts as inside when all three values share a sign; zero fits either
            // sign, so points on an edge count as inside.
            if (v1 >= 0 && v2 >= 0 && v3 >= 0 || v1 <= 0 && v2 <= 0 && v3 <= 0) return true;
            return false;
        }
    }
}
