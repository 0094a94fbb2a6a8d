/*
 * A one-way binding converter that turns a double into a Thickness with only the left side set,
 * for example 12 into (12, 0, 0, 0); ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Welletec.Pilot.VisualElements.Controls.Slider
{
    public class DoubleToLeftMarginConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing accepts a boxed double or null and turns null into a zero Thickness; a
            // value of any other type throws InvalidCastException.
            var valueOpt = (double?)value;
            return valueOpt.HasValue ? new Thickness(valueOpt.Value, 0, 0, 0) : new Thickness(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
