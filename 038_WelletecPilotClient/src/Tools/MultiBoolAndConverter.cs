/*
 * A multi-binding converter that returns true when all bound bool values are true; as a markup
 * extension it can be written inline in XAML.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.Client.Tools
{
    class MultiBoolAndConverter : MarkupExtension, IMultiValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not bools are ignored, so {true, "x"} gives true, and an empty array
            // also gives true.
            return values.OfType<bool>().All(x => x);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported; converting back throws.
            throw new NotImplementedException();
        }
    }
}
