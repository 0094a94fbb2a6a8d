/*
 * Event data naming the object whose report storage changed, passed to the listeners subscribed to
 * that storage.
 */
using System;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Reports
{
    public class ReportStorageChangedEventArgs : EventArgs
    {
        public IObject Object { get; set; }
        public ReportStorageChangedEventArgs(IObject obj)
        {
            Object = obj;
        }
    }
}
