/*
 * Multi-binding converter that yields true only when every value is a boxed true; a null or
 * non-bool value gives false, and an empty set gives true.
 */
namespace Welletec.Pilot.BimViewer.Manager
{
    using System;
    using System.Globalization;
    using System.Linq;
    using Welletec.Pilot.Theme.Tools;
    using Welletec.Pilot.VisualElements.Tools;

    public class MultiBooleanConverter : BaseValueConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.All(v => v is bool b && b);
        }
    }
}
