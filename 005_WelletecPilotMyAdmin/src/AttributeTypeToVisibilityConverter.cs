/*
 * A markup extension and converter that shows an element only when the bound MAttrType equals
 * VisibleFor, which is set in XAML.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin
{
    internal class AttributeTypeToVisibilityConverter : MarkupExtension, IValueConverter
    {
        public MAttrType VisibleFor { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var at = value as MAttrType?;
            // A value that is null or not an MAttrType gives Collapsed, as does any type other
            // than VisibleFor.
            return at.HasValue && at.Value == VisibleFor
                       ? Visibility.Visible
                       : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning itself lets the converter be declared inline in XAML markup.
            return this;
        }
    }
}
