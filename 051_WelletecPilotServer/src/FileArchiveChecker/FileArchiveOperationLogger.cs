/*
 * Writes file archive check entries as lines of a UTF-8 text file in the system temp folder, one
 * file per database name and operation start time.
 */
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    class FileArchiveOperationLogger : IFileArchiveOperationLogger
    {
        public void Log(string databaseName, DateTime startTime, FileState state, Guid objId, string objName, DateTime createdDate, Guid fileId,
            string fileName)
        {
            // The created date is converted to local time and printed in the invariant short date
            // and time pattern.
            LogImpl(databaseName, startTime, $"{state}: object [id={objId}, name={objName},{ToString(createdDate)}, file [id={fileId}, name={fileName}]");
        }

        public void Log(string databaseName, DateTime startTime, FileState state, string title)
        {
            LogImpl(databaseName, startTime, $"{state}: {title}");
        }

        public void LogImpl(string databaseName, DateTime startTime, string content)
        {
            // The lock serialises writers on this instance so lines from concurrent calls do not
            // interleave; the file is reopened for every line.
            lock (this)
            {
                string filePath = GetLogFilePath(databaseName, startTime);
                using (FileStream stream = File.Open(filePath, FileMode.OpenOrCreate))
                using (StreamWriter sw = new StreamWriter(stream, Encoding.UTF8))
                {
                    // OpenOrCreate positions the stream at the start, so seeking to the end turns
                    // the write into an append.
                    stream.Seek(0, SeekOrigin.End);
                    sw.WriteLine(content);
                }
            }
        }

        public string GetLogFilePath(string databaseName, DateTime startTime)
        {
            // Invalid file-name characters are removed from the database name so it can form part
            // of the file name.
            return Path.Combine(Path.GetTempPath(), $"{databaseName.RemoveInvalidFileNameCharacters()}_{startTime:yyyyMMddhhmmss}.log");
        }

        private static string ToString(DateTime t)
        {
            return t.ToLocalTime().ToString("g", CultureInfo.InvariantCulture);
        }
    }
}
