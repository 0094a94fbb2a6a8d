/*
 * Converts bool to Visibility and back, and can be used directly in XAML because ProvideValue
 * returns the instance itself. Each markup use creates its own instance with its own TrueValue and
 * FalseValue. The defaults map true to Visible and false to Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.VisualElements.Tools
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanToVisibilityConveter : MarkupExtension, IValueConverter
    {
        private Visibility _trueValue = Visibility.Visible;
        private Visibility _falseValue = Visibility.Collapsed;

        public Visibility TrueValue
        {
            get { return _trueValue; }
            set { _trueValue = value; }
        }

        public Visibility FalseValue
        {
            get { return _falseValue; }
            set { _falseValue = value; }
        }

        /// <summary>
        /// Any non-bool input, including null, gives null rather than a Visibility.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                var isTrue = (bool) value;
                return isTrue ? TrueValue : FalseValue;
            }

            return null;
        }

        /// <summary>
        /// TrueValue is checked first, so if both values are set to the same Visibility it converts
        /// back to true. Example: with FalseValue set to Hidden, Hidden gives false, while
        /// Collapsed matches neither value and gives null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Object.Equals(value, TrueValue))
                return true;

            if (Object.Equals(value, FalseValue))
                return false;

            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
