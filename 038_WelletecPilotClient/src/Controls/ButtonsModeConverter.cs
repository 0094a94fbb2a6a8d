/*
 * Converts between a ToolbarButtonMode and a bool for WPF bindings. Because it is also a
 * MarkupExtension whose ProvideValue returns itself, XAML can create it inline.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Client.Controls
{
    class ButtonsModeConverter : MarkupExtension, IValueConverter
    {
        public ToolbarButtonMode TrueValue { get; set; }
        public ToolbarButtonMode FalseValue { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is null or not a ToolbarButtonMode yields false. Only a value equal to
            // TrueValue yields true.
            return (value as ToolbarButtonMode?) == TrueValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything other than a boxed true, including null, maps back to FalseValue.
            return (value as bool?) == true ? TrueValue : FalseValue;
        }
    }
}
