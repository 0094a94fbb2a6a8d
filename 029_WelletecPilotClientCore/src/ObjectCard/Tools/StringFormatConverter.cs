/*
 * Formats values[0] with the format string in values[1], using the culture named in an optional
 * values[2], or else the current UI culture. Fewer than two values, a null value or an empty
 * format yield null. Any formatting error, such as a bad format or an unknown culture name,
 * returns the raw format string.
 */
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Theme.Tools;
using System;
using System.Globalization;

namespace Welletec.Pilot.ClientCore.ObjectCard.Tools
{
    public class StringFormatConverter : BaseValueConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2)
            {
                return null;
            }

            object minValue = values[0];
            string format = values[1] as string;
            string minValueCulture = null;

            if (values.Length > 2)
            {
                minValueCulture = values[2] as string;
            }

            if (minValue == null || string.IsNullOrEmpty(format))
            {
                return null;
            }

            try
            {
                return string.Format(!string.IsNullOrEmpty(minValueCulture) ?
                    new CultureInfo(minValueCulture) : CultureInfo.CurrentUICulture, format, minValue);
            }
            catch
            {
                return format;
            }
        }
    }
}
