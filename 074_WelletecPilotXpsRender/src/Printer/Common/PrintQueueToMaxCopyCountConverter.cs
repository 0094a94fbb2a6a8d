/*
 * Converts a PrintQueue to the MaxCopyCount from its print capabilities, which are queried again
 * on each conversion. That count is nullable, and a value that is not a PrintQueue gives null.
 */
using System;
using System.Globalization;
using System.Printing;
using System.Windows.Data;

namespace Welletec.Pilot.XpsRender.Printer.Common
{
  internal class PrintQueueToMaxCopyCountConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      PrintQueue queue = value as PrintQueue;
      if (queue != null)
      {
        return queue.GetPrintCapabilities().MaxCopyCount;
      }

      return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
