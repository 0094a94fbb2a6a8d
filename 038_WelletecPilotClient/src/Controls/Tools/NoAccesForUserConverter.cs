/*
 * Multi-binding converter that formats a no-access message. values[0] is the format string, which
 * falls back to DefaultFormatString when blank. values[1] is the user name, which a resource
 * placeholder replaces when it is null or empty. ProvideValue returns the instance, so it can be
 * used directly as a XAML markup extension.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.Client.Controls.Tools
{
    public class NoAccesForUserConverter : MarkupExtension, IMultiValueConverter
    {
        public string DefaultFormatString { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any number of bound values other than two yields an empty string.
            if (values.Length != 2) return string.Empty;

            var formatString = values[0] as string;
            if (string.IsNullOrWhiteSpace(formatString))
                formatString = DefaultFormatString;

            var user = values[1] as string;

            if (formatString == null) return string.Empty;
            return string.Format(formatString, string.IsNullOrEmpty(user) ? Properties.Resources.DefaultUserPlaceholder : user);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
