/*
 * Declares long-running server operations: checking whether a named action is running, and
 * starting a database backup with callbacks.
 */
using System;

namespace Welletec.Pilot.Server
{
    interface ILongRunningProcesses
    {
        bool IsActionInProcess(string name);
        bool IsEmpty { get; }
        void DoBackup(string database, string backupFilePath, Action completeAction, Action<string> failedAction);
    }
}
