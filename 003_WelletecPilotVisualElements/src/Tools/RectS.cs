using System;


// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// A stored rectangle: position and size.
    /// </summary>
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
    }
}
