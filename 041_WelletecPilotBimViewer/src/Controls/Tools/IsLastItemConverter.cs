/*
 * Multi-binding converter that is true when the first value, an index, is one less than the
 * second, a count, e.g. index 4 with count 5. Any value that is not an int, such as an unset
 * binding, gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.BimViewer.Controls.Tools
{
    public class IsLastItemConverter: MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // At least two values are needed; with fewer, the indexing throws
            // IndexOutOfRangeException.
            var currentIndex = values[0] as int?;
            var collectionCount = values[1] as int?;
            return currentIndex != null && collectionCount != null && collectionCount.Value - currentIndex.Value == 1;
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
