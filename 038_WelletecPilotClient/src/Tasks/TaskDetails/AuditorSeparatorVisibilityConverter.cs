/*
 * Multi-value converter that hides a separator when the item it belongs to equals the last string
 * of an ItemCollection, showing it otherwise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Tasks.TaskDetails
{
    public class AuditorSeparatorVisibilityConverter : BaseValueConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Wrong input count, or a first value that is not an ItemCollection, hides the
            // separator.
            if (values.Length != 2)
                return Visibility.Collapsed;
            List<string> itemCollection = (values[0] as ItemCollection)?.Cast<string>().ToList();
            if (itemCollection == null) return Visibility.Collapsed;
            var value = values[1] as string;

            // Compares by string value, so an earlier entry equal to the last one also loses its
            // separator.
            return itemCollection.Last() == value ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
