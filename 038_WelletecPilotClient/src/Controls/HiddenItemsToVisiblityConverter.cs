/*
 * Returns Visibility.Visible when the bound sequence of NodeViewModel items holds at least one
 * item, and Collapsed when it is null or empty; any other value type fails the cast.
 */
using Welletec.Pilot.Theme.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Controls
{
    public class HiddenItemsToVisiblityConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var source = (IEnumerable<NodeViewModel>)value;
            return source != null && source.Any() ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
