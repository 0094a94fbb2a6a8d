/*
 * Loads a semicolon-separated report from Logs/get_files.csv under the Pilot-Converter folder in
 * local application data into a map keyed by integer file id, then answers lookups against that
 * map. The constructor checks that the file exists, loads it only if it does, and always writes an
 * XML header through the "XmlLogger" logger. WriteReportLog writes one "path|filename" line for a
 * known id, and GetMd5 returns the stored value for a known id. Both do nothing, or return a
 * default, for an unknown id. Dispose writes the matching footer once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Welletec.Pilot.Converter.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;
using log4net;

namespace Welletec.Pilot.Converter.Files
{
    internal class FileReportLogger : IFileReportLogger, IDisposable
    {
        private readonly ILog _logger = log4net.LogManager.GetLogger("XmlLogger");
        private readonly string ManualRepFilename = "get_files.csv";

        /// <summary>
        /// Report entries keyed by the integer in the first CSV field; a later line with the same
        /// key replaces the earlier one.
        /// </summary>
        private readonly Dictionary<int, FileInfo> _lines = new Dictionary<int, FileInfo>();
        private readonly bool _isReportFileExists;
        private bool _isDisposed;

        public FileReportLogger()
        {
            var baseDir = Path.Combine(SpecialDirectoryProvider.LocalApplicationData, "Pilot-Converter");

            // The result is cached so that IsReportExists answers without touching the disk again.
            _isReportFileExists = IsReportFileExists();
            if (_isReportFileExists)
            {
                var manualReport = Path.Combine(baseDir, "Logs", ManualRepFilename);
                LoadManualReport(manualReport);
            }

            // Written even when no report was found, so Dispose always has a header to close with
            // its footer.
            _logger.AddXmlHeader();
        }

        public void WriteReportLog(int fileId, Guid pilotFileId)
        {
            FileInfo line;
            if (!_lines.TryGetValue(fileId, out line))
            {
                return;
            }

            // The Guid becomes a storage-style relative path, which is logged before the filename
            // with "|" between them.
            var id = GetFilePath(pilotFileId);

            _logger.Info(id + "|" + line.Filename);
        }

        public Md5 GetMd5(int fileId)
        {
            FileInfo line;
            if (!_lines.TryGetValue(fileId, out line))
            {
                return default(Md5);
            }

            return line.Md5New;
        }

        public bool IsReportExists()
        {
            return _isReportFileExists;
        }

        public int FilesCount => _lines.Count;

        public bool IsReportFileExists()
        {
            var baseDir = Path.Combine(SpecialDirectoryProvider.LocalApplicationData, "Pilot-Converter");
            var manualReport = Path.Combine(baseDir, "Logs", ManualRepFilename);

            return File.Exists(manualReport);
        }

        private string GetFilePath(Guid fileId)
        {
            byte[] bytes = fileId.ToByteArray();
            // The path is byte 14, then byte 15, then the full Guid string, joined with the
            // platform separator; bytes 3 and 200 give "3\200\<guid>" on Windows.
            return Path.Combine(bytes[14].ToString(CultureInfo.InvariantCulture), bytes[15].ToString(CultureInfo.InvariantCulture), fileId.ToString());
        }

        private void LoadManualReport(string filename)
        {
            var lines = File.ReadAllLines(filename);
            foreach (var line in lines)
            {
                var split = line.Split(';');
                int key;
                // Lines that do not have exactly three fields, or whose first field is not an
                // integer, are skipped without error; "12;a;b" stores key 12 with "a" and "b"
                // passed to the entry in that order.
                if (split.Length == 3 && int.TryParse(split[0], out key))
                {
                    _lines[key] = new FileInfo(split[1], split[2]);
                }
            }
        }

        public void Dispose()
        {
            // Guards against a second footer when Dispose is called again.
            if (_isDisposed)
                return;

            _logger.AddXmlFooter();

            _isDisposed = true;
        }
    }
}
