/*
 * Markup-extension multi-value converter that fills StringFormat with the bound values; it works
 * one way only, since ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.BimViewer.Controls.Tools
{
    class StringFormatConverter : MarkupExtension, IMultiValueConverter
    {

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The values array becomes the format arguments, so {0} is the first binding. The
            // default empty format gives "", and a placeholder beyond the number of values throws
            // FormatException.
            return String.Format(StringFormat, values);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public string StringFormat { get; set; } = string.Empty;
    }
}
