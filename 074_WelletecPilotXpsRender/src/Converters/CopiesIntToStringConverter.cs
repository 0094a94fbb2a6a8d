/*
 * WPF converter between a copy count and its text: anything other than an int shows as "1", and
 * converting back keeps the first run of digits.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.Converters
{
    public class CopiesIntToStringConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var res = (value as int?);
            if (res == null)
            {
                return "1";
            }

            return res.ToString();
        }

        protected override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var i = (string)value;
            // Null or empty input gives null. Otherwise "3 copies" becomes "3", and text without
            // digits gives an empty string.
            return string.IsNullOrEmpty(i) ? null : Regex.Match(i, @"\d+").Value;
        }
    }
}
