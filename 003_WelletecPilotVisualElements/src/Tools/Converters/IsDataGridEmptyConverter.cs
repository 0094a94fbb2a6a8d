/*
 * Multi-binding converter that takes a bool flag and an item count and returns whether the grid
 * counts as empty.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.VisualElements.Tools.Converters
{
    public class IsDataGridEmptyConverter : MarkupExtension, IMultiValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var isSynchronized = values[0] as bool?;
            var itemCount = values[1] as int?;
            // With the flag true, a count of one counts as empty; with the flag false or missing,
            // only zero does. Examples: (true, 1) gives true, (false, 1) gives false, (null, 0)
            // gives true. Fewer than two values throw IndexOutOfRangeException.
            return (isSynchronized == true) && (itemCount == 1) || (isSynchronized != true) && (itemCount == 0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
