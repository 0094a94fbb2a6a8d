/*
 * Combines three bound values into one flag that is true when any of them is a boolean true
 * (Ctrl-hover, hover, selection). A value that isn't a bool counts as false; at least three values
 * are required, and any beyond the third are ignored.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Welletec.Pilot.XpsRender.Adorners
{
    public class ThreeBooleanConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var isCtrlMouseOver = values[0] is bool && (bool)values[0];
            var isMouseOver = values[1] is bool && (bool)values[1];
            var isSelected = values[2] is bool && (bool)values[2];
            return isCtrlMouseOver ||
                   isMouseOver ||
                   isSelected;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
