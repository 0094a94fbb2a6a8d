/*
 * Value converter that shows the text after a value's first comma, e.g. "A,B,C" gives "B". Text
 * without a comma is returned whole, and converting back throws.
 */
using System;
using System.Globalization;
using System.Printing;
using System.Windows.Data;

namespace Welletec.Pilot.XpsRender.Printer.Common
{
  internal class DescriptionToTypeConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      string strValue = value.ToString();

      string[] strArr = strValue.Split(',');

      return strArr.Length > 1 ? strArr[1] : strValue;
    }


    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
