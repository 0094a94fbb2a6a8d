/*
 * Maps Visibility to bool and back, and can be used as a converter or directly as a markup
 * extension because ProvideValue returns the instance itself. TrueValue defaults to Visible, the
 * enum's zero value, and FalseValue defaults to Collapsed; any other input to Convert gives null.
 * The multi-value form reports true only when every input equals TrueValue.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.Theme.Tools
{
    [ValueConversion(typeof(Visibility), typeof(bool))]
    public class VisibilityToBooleanConverter : MarkupExtension, IValueConverter, IMultiValueConverter
    {
        private Visibility _trueValue;

        public Visibility TrueValue
        {
            get { return _trueValue; }
            set { _trueValue = value; }
        }

        private Visibility _falseValue = Visibility.Collapsed;

        public Visibility FalseValue
        {
            get { return _falseValue; }
            set { _falseValue = value; }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With the defaults, Visible gives true, Collapsed gives false and Hidden gives null.
            if (Equals(value, TrueValue))
                return true;

            if (Equals(value, FalseValue))
                return false;

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
                return (bool)value ? TrueValue : FalseValue;

            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Each value must be a Visibility or Cast throws; an empty array counts as all true.
            var all = values.Cast<Visibility>().All(v => Equals(v, TrueValue));
            return Convert(all ? TrueValue : FalseValue, targetType, parameter, culture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
