/*
 * Holds four settable strings describing a printer for display, namely status, full name, first
 * page format and parameters, with no behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Client.Dialogs.BatchPrint;
using System.Printing;
using Welletec.Pilot.Client.Dialogs;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint
{
    internal class PrinterMasterDisplayParams   
    {
        public string Status { get; set; }
        public string PrinterFullName { get; set; }
        public string FirstPageFormat { get; set; }

        public string PrinterParameters { get; set; }
    }
}
