/*
 * A WPF value converter that turns a NotificationChangeKind into the display text configured in
 * its Items dictionary; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Dialogs.Notifications
{
    class NotificationActionToStringConverter : IValueConverter
    {
        public ChangeNamesDictionary Items { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Using as with a nullable type gives null for any value that is not a boxed
            // NotificationChangeKind, so such input is returned unchanged.
            NotificationChangeKind? kind = value as NotificationChangeKind?;

            if (Items == null || !kind.HasValue)
            {
                return value;
            }

            ChangeNameItem item;
            // A kind that is missing from Items also returns the original value, not null or an
            // empty string.
            return Items.TryGetValue(kind.Value, out item) ? item.Value : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
