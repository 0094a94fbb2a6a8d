/*
 * Markup extension that returns the given Thickness with each side multiplied by 96 over the
 * screen DPI. Left and Right use the horizontal DPI, and Top and Bottom use the vertical DPI.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace Welletec.Pilot.VisualElements.Tools
{
    [MarkupExtensionReturnType(typeof(Thickness))]
    public class DeviceDependentThicknessExtension : MarkupExtension
    {
        public Thickness Thickness { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Example: Left 12 at a horizontal DPI of 144 becomes 12 * 96 / 144 = 8.
            return new Thickness(Thickness.Left * (96.0 / Dpi.X), 
                Thickness.Top * (96.0 / Dpi.Y), 
                Thickness.Right * (96.0 / Dpi.X), 
                Thickness.Bottom * (96.0 / Dpi.Y));
        }
    }
}
