/*
 * Writes one log record per checked file for a database's check run and gives the path of that
 * run's log file.
 */
using System;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    public interface IFileArchiveCheckOperationLogger
    {
        void Log(string databaseName, DateTime startTime, string title, Guid objId, Guid fileId, FileState state, DateTime createdDate);
        string GetLogFilePath(string databaseName, DateTime startTime);
    }
}
