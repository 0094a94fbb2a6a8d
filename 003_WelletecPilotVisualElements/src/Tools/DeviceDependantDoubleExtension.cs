/*
 * Markup extension that turns a device-pixel length into device-independent units by multiplying
 * Value by 96 over the screen DPI on the chosen axis.
 */
using System;
using System.Windows.Markup;

namespace Welletec.Pilot.VisualElements.Tools
{
    [MarkupExtensionReturnType(typeof(double))]
    public class DeviceDependantDoubleExtension : MarkupExtension
    {
        public double Value { get; set; }

        public UnitDependsOn DependsOn { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Example: Value 10 with DpiX at 120 DPI gives 10 * 96 / 120 = 8. DependsOn defaults
            // to DpiX, the first enum member.
            return Value * (DependsOn == UnitDependsOn.DpiX ? 96 / (double)Dpi.X : 96 / (double)Dpi.Y);
        }
    }
}
