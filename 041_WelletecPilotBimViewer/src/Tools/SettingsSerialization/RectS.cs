/*
 * Serializable copy of a WPF Rect, with conversions in both directions.
 */
using System;
using System.Windows;

namespace Welletec.Pilot.BimViewer.Tools.SettingsSerialization
{
    [Serializable]
    public class RectS
    {
        public RectS()
        {
        }

        public RectS(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>
        /// The Rect constructor rejects a negative width or height, so a RectS built from
        /// Rect.Empty, whose size is negative infinity, throws here.
        /// </summary>
        public static Rect ToRect(RectS rectS)
        {
            return new Rect(rectS.X, rectS.Y, rectS.Width, rectS.Height);
        }

        public static RectS FromRect(Rect rect)
        {
            // For the source rectangle, Left and Top are the same as X and Y.
            return new RectS
            {
                X = rect.Left,
                Y = rect.Top,
                Width = rect.Width,
                Height = rect.Height
            };
        }
    }
}
