/*
 * Event data for a finished print job: the job's details and whether it ended with an error, both
 * fixed at construction.
 */
using System;

namespace Welletec.Pilot.Client.AutoImport
{
    public class PrintCompletedEventArgs : EventArgs
    {
        public PrintJobInfo Info { get; private set; }
        public bool CompletedWithError { get; private set; }

        public PrintCompletedEventArgs(PrintJobInfo info, bool completedWithError)
        {
            Info = info;
            CompletedWithError = completedWithError;
        }
    }
}
