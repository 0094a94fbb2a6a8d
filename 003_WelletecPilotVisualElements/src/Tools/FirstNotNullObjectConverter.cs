/*
 * Multi-binding converter that returns the first non-null value, or null when every value is null
 * or the array is empty.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class FirstNotNullObjectConverter : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // DependencyProperty.UnsetValue is not null, so an unresolved binding counts as a
            // value here and can be returned.
            return values.FirstOrDefault(x => x != null);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
