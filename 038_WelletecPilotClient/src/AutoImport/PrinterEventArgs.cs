/*
 * Event data carrying one print job status, fixed at construction.
 */
using System;

namespace Welletec.Pilot.Client.AutoImport
{
    public class PrinterEventArgs : EventArgs
    {
        public PrintJobStatus PrintJobStatus { get; private set; }

        public PrinterEventArgs(PrintJobStatus printJobStatus)
        {
            PrintJobStatus = printJobStatus;
        }
    }
}
