/*
 * One-way converter that turns any bound value into its string form, passed through
 * EscapeAcceleratorInTitle; null stays null, and converting back throws NotSupportedException.
 */
using Welletec.Pilot.Core;
using System;
using System.Windows.Data;

namespace Welletec.Pilot.MyAdmin.Tools
{
    public class TooltipTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            return value.ToString().EscapeAcceleratorInTitle();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
