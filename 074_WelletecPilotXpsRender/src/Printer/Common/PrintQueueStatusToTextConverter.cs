/*
 * Turns a PrintQueue into localized status text from Resources. A value that is not a PrintQueue
 * gives an empty string, and any exception inside the conversion gives UnknownStatus. Converting
 * back throws.
 */
using System;
using System.Globalization;
using System.Printing;
using Welletec.Pilot.XpsRender.Properties;
using System.Windows.Data;

namespace Welletec.Pilot.XpsRender.Printer.Common
{
  public class PrintQueueStatusToTextConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        PrintQueue currentPrinter = value as PrintQueue;
        string currentStatus = string.Empty;

        if (currentPrinter == null)
        {
          return string.Empty;
        }

        // Each test compares the whole flags value for equality, so only a status made of exactly
        // one listed flag matches, and at most one text is appended. PaperJam together with
        // TonerLow matches none and gives an empty string.
        if (currentPrinter.QueueStatus == PrintQueueStatus.PaperProblem)
        {
          currentStatus = currentStatus + Resources.PaperProblem;
        }

        if (currentPrinter.QueueStatus == PrintQueueStatus.NoToner)
        {
          currentStatus = currentStatus + Resources.NoToner;
        }

        if (currentPrinter.QueueStatus == PrintQueueStatus.DoorOpen)
        {
          currentStatus = currentStatus + Resources.DoorOpen;
        }

        if (currentPrinter.QueueStatus == PrintQueueStatus.Error)
        {
          currentStatus = currentStatus + Resources.ErrorPrinter;
        }

        if (currentPrinter.QueueStatus == PrintQueueStatus.NotAvailable)
        {
          currentStatus = currentStatus + Resources.NotAvailable;
        }

        if (currentPrinter.QueueStatus == PrintQueueStatus.Offline)
        {
          currentStatus = currentStatus + Resources.Offline;
        }

        if (currentPrinter.QueueStatus == PrintQueueStatus.OutOfMemory)
        {
          currentStatus = currentStatus + Resources.OutOfMemory;
        }

        if (currentPrinter.QueueStatus == PrintQueueStatus.PaperOut)
        {
          currentStatus = currentStatus + Resources.PaperOut;
        }

        // The only flag combination handled: PaperOut together with Error shows the PaperOut text.
        if (currentPrinter.QueueStatus == (PrintQueueStatus.PaperOut | PrintQueueStatus.Error))
        {
          currentStatus = currentStatus + Resources.PaperOut;
        }

        if (currentPrinter.QueueStatus == PrintQueueStatus.OutputBinFull)
        {
          currentStatus = currentStatus + Resources.OutputBinFull;
        }

        if (currentPrinter.QueueStatus == PrintQueueStatus.PaperJam)
        {
          currentStatus = currentStatus + Resources.PaperJam;
        }

        if (currentPrinter.QueueStatus == PrintQueueStatus.Paused)
        {
          currentStatus = currentStatus + Resources.Paused;
        }

        if (currentPrinter.QueueStatus == PrintQueueStatus.TonerLow)
        {
          currentStatus = currentStatus + Resources.TonerLow;
        }

        if (currentPrinter.QueueStatus == PrintQueueStatus.UserIntervention)
        {
          currentStatus = currentStatus + Resources.UserIntervention;
        }

        // None means no flag is set, which is shown as Ready.
        if (currentPrinter.QueueStatus == PrintQueueStatus.None)
        {
          currentStatus = currentStatus + Resources.Ready;
        }

        return currentStatus;
      }
      catch (Exception)
      {
        // Any exception from the try block ends here instead of reaching the binding.
        return Resources.UnknownStatus;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
