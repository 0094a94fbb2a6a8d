using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Welletec.Pilot.MyAdmin.Tools
{
    /// <summary>
    /// A list's selected item as the one-item selection list the view models take (none: an empty
    /// list); their first item back to the list.
    /// </summary>
    public class SelectedItemToListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as IList)?.Cast<object>().FirstOrDefault();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? new ArrayList() : new ArrayList { value };
        }
    }
}
