using System.Windows;
using System.Windows.Media;

namespace Welletec.Pilot.Theme
{
    /// <summary>
    /// The accent the client's palette is built from: the colour Windows gives its window frames,
    /// made opaque.
    /// </summary>
    public static class AccentColor
    {
        public static Color Value
        {
            get
            {
                var color = SystemParameters.WindowGlassColor;
                return Color.FromRgb(color.R, color.G, color.B);
            }
        }
    }
}
