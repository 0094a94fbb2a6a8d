/*
 * Binding converter that returns true when the bound item is an ObjectNotificationViewModel or a
 * subclass such as ProjectItemNotificationViewModel. It works one way only, since ConvertBack
 * throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Welletec.Pilot.Client.Dialogs.Notifications.Tools
{
    internal class IsObjectNotificationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is ObjectNotificationViewModel;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
