/*
 * Appends text lines describing file-archive operations to a log file in the system temp folder,
 * one file per database name and start time. Both Log overloads format a line and pass it to
 * LogImpl. LogImpl serialises writes made through the same instance with a lock.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    internal class FileArchiveOperationLogger : IFileArchiveOperationLogger
    {
        public void Log(string databaseName, DateTime startTime, FileState state, Guid objId, string objName, DateTime createdDate, 
            Guid fileId, string fileName)
        {
            var content = $"{state}: object [id={objId}, name={objName},{ToString(createdDate)}, file [id={fileId}, name={fileName}]";
            LogImpl(databaseName, startTime, content);
        }

        public void Log(string databaseName,  DateTime startTime, FileState state, string title)
        {
            var content = $"{state}: {title}";
            LogImpl(databaseName, startTime, content);
        }

        public void LogImpl(string databaseName, DateTime startTime, string content)
        {
            lock (this)
            {
                using (var fileStream = File.Open(GetLogFilePath(databaseName, startTime), FileMode.OpenOrCreate))
                {
                    using (var streamWriter = new StreamWriter(fileStream, Encoding.UTF8))
                    {
                        // OpenOrCreate starts at position zero, so seeking to the end makes each
                        // write append instead of overwriting earlier lines.
                        fileStream.Seek(0, SeekOrigin.End);
                        streamWriter.WriteLine(content);
                    }
                }
            }
        }

        public string GetLogFilePath(string databaseName, DateTime startTime)
        {
            // Invalid file-name characters are stripped from the database name. For example,
            // database "main" yields main_ followed by a fourteen-digit timestamp and .log.
            return Path.Combine(Path.GetTempPath(), $"{databaseName.RemoveInvalidFileNameCharacters()}_{startTime:yyyyMMddhhmmss}.log");
        }

        private static string ToString(DateTime t)
        {
            return t.ToLocalTime().ToString("g", CultureInfo.InvariantCulture);
        }
    }
}
