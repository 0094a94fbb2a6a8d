/*
 * Exposes a file-archive check run's start time, state, progress counts, error and result file,
 * and lets a caller stop it.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    public interface IFileArchiveCheckOperation
    {
        DateTime StartTime { get; }
        FileArchiveCheckOperationState State { get; }
        long CheckedCount { get; }
        long TotalCount { get; }
        Exception Error { get; }
        string ResultFilePath { get; }
        bool HasErrors { get; }
        void Stop();
    }
}
