/*
 * Binds a radio button to a selection value. The button is checked when the value's text equals
 * the parameter's; checking it sends back the parameter, and unchecking sends back null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Welletec.Pilot.XpsRender.Printer.Common
{
  public class PageRangeSelectionToBoolConverter : IValueConverter
  {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value.ToString() == parameter.ToString())
      {
        return true;
      }

      return false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (!(bool)value)
        return null;
      return parameter;
    }
  }
}
