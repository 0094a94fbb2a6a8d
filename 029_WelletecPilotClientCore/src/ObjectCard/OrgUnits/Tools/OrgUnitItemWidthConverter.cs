/*
 * XAML converter that scales a nullable multiplier by a fixed width of 64. ProvideValue returns
 * the converter itself so it can be used inline in markup.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Tools
{
    public class OrgUnitItemWidthConverter : MarkupExtension, IValueConverter
    {
        private static int PointWidth = 64;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Lifted int arithmetic: null gives null, and 3 gives 192. A boxed value of any other
            // type throws InvalidCastException.
            var widthMultiplier = (int?) value;
            return PointWidth * widthMultiplier;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
