/*
 * Appends one comma-separated record per call to a log in the temp folder: state, object id, file
 * id, title and local creation time. The log name comes from the database and the run's start
 * time, so every call for one run writes to the same file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    internal class FileArchiveCheckOperationLogger : IFileArchiveCheckOperationLogger
    {
        public void Log(string databaseName, DateTime startTime, string title, Guid objId, Guid fileId, FileState state,
            DateTime createdDate)
        {
            // Locking the instance stops concurrent Log calls in this process from writing to the
            // file at the same time.
            lock (this)
            {
                using (var fs = File.Open(GetLogFilePath(databaseName, startTime), FileMode.OpenOrCreate))
                {
                    using (var sw = new StreamWriter(fs, Encoding.UTF8))
                    {
                        // OpenOrCreate starts at position 0, so without this seek each line would
                        // overwrite the start of the file instead of being appended.
                        fs.Seek(0, SeekOrigin.End);
                        sw.WriteLine(string.Join(",", state, objId, fileId, title,
                            createdDate.ToLocalTime().ToString("g", CultureInfo.InvariantCulture)));
                    }
                }
            }
        }
        
        public string GetLogFilePath(string databaseName, DateTime startTime)
        {
            return Path.Combine(Path.GetTempPath(), string.Format("{0}_{1:yyyyMMddhhmmss}.log",
                databaseName.RemoveInvalidFileNameCharacters(), startTime));
        }
    }
}
