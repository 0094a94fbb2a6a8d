/*
 * Multi-binding converter that prefers the first non-empty string among the values. Otherwise it
 * falls back to the first value of any type that is neither null nor unset.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class FirstNotNullOrEmptyStringConverter : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value gives null for `v as string`, so it never wins this pass.
            // Examples: (null, "", "a") gives "a", and (UnsetValue, "", 5) gives "" from the
            // fallback pass.
            var firstValue = values.FirstOrDefault(v => !string.IsNullOrEmpty(v as string) && v != DependencyProperty.UnsetValue);
            return firstValue ?? values.FirstOrDefault(v => v != null && v != DependencyProperty.UnsetValue);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
