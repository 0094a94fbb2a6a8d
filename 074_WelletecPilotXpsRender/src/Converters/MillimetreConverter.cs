/*
 * Converts between WPF device-independent units, at 96 per inch, and whole millimetres shown as
 * text, using 25.4 mm per inch. Binding to the view calls FromDpiToMm, and binding back parses the
 * text and passes it through ToDpi.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Welletec.Pilot.XpsRender.Converters
{

    [ValueConversion(typeof(int), typeof(string))]
    public class MillimetreConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FromDpiToMm(System.Convert.ToDouble(value));
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int val;
            try
            {
                val = ToDpi((string)value);
            }
            catch (Exception)
            {
                val = 0;
            }
            return val;
        }


        public static string FromDpiToMm(double value)
        {
            string result;
            try
            {
                // For example, 96 units gives 25.4 mm, which is rounded and formatted as "25" in
                // the current culture.
                result = Math.Round(ToMm(value)).ToString("f0");
            }
            catch (Exception)
            {
                return "0";
            }
            return result;
        }


        public static int ToDpi(string value)
        {
            int val = 0;
            // Text that does not parse as an integer leaves val at 0, so it converts to 0 units.
            int.TryParse(value, out val);
            return ToDpi(val);
        }

        public static int ToDpi(int value)
        {
            // The division promotes the int to double; for example, 10 mm gives 37.795…, which
            // Convert.ToInt32 rounds to 38.
            return System.Convert.ToInt32(value / 25.4 * 96.0);
        }

        public static int ToDpi(double value)
        {
            return System.Convert.ToInt32(value / 25.4 * 96.0);
        }


        public static double ToMm(double dpiValue)
        {
            return dpiValue / 96.0 * 25.4;
        }


        public static string ToDpiAsString(string value)
        {
            return ToDpi(value).ToString(CultureInfo.InvariantCulture);
        }
    }
}
