/*
 * Shows a progress element only for a positive long value; null, zero, negative or non-long values
 * give Hidden, which keeps the element's layout space.
 */
using System;
using System.Globalization;
using System.Windows;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.Tools
{
    class ProgressVisibilityConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An int value fails this cast and so also hides the element.
            var number = value as long?;
            if (number != null && number > 0)
                return Visibility.Visible;
            return Visibility.Hidden;
        }
    }
}
