/*
 * Visible when the bound value is null, empty or not a string; Collapsed for any non-empty string.
 */
using System;
using System.Globalization;
using System.Windows;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class HintMessageVisibilityConverter: BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            return string.IsNullOrEmpty(text) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
