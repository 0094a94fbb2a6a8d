using System;
using System.Diagnostics;

namespace Welletec.Pilot.Updater.Interface
{
    /// <summary>
    /// The updater's log, written with the levels of the Windows event log.
    /// </summary>
    public interface IWindowsLogger
    {
        void WriteLog(string message, EventLogEntryType type);

        void WriteLog(string message, EventLogEntryType type, Exception exception);
    }
}
