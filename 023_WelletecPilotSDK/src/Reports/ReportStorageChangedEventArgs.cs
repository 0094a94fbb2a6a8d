/*
 * Event arguments for a report storage change; they hold the affected data object, set once in the
 * constructor.
 */
using System;

namespace Welletec.Pilot.SDK.Reports
{
    public class ReportStorageChangedEventArgs : EventArgs
    {
        public ReportStorageChangedEventArgs(IDataObject dataObject)
        {
            DataObject = dataObject;
        }

        public IDataObject DataObject { get; }
    }
}
