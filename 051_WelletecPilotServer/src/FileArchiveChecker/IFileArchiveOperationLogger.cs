/*
 * Logs file archive check results per database name and operation start time, either per file with
 * its object details or as a single titled entry.
 */
using System;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    public interface IFileArchiveOperationLogger
    {
        void Log(
            string databaseName,
            DateTime startTime,
            FileState state,
            Guid objId,
            string objName,
            DateTime createdDate,
            Guid fileId,
            string fileName);

        void Log(
            string databaseName,
            DateTime startTime,
            FileState state,
            string title);

        /// <summary>
        /// Takes the same database name and start time that are passed to Log.
        /// </summary>
        string GetLogFilePath(string databaseName, DateTime startTime);
    }
}
