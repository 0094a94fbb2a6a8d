/*
 * Callback contract from scene code to its host, covering load completion, exception, trace and
 * message reporting, and running actions on the UI thread.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils
{
    public interface ISceneFeedback
    {
        void OnObjectsLoaded();
        void ReportException(Exception ex);
        void ReportTrace(Dictionary<string, string> telemetry, bool logOnly);
        void ReportWarning(string message);
        void ReportError(string message);
        void ReportInfo(string message);
        void RunOnUIThread(Action action);
    }
}
