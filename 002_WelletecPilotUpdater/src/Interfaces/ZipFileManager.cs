/*
 * Reads a zip archive and works only with the entries under its top-level "source/" folder. It
 * lists their names with that prefix removed and extracts them next to the archive file. Read must
 * be called first, since the other members use the archive and path it stores, and Dispose
 * releases the archive. Unzip checks every entry before extracting any of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;

namespace Welletec.Pilot.Updater.Interfaces
{
    public class ZipFileManager : IZipFile, IDisposable
    {
        private const string SOURCE_FOLDER_NAME = "source/";
        private ZipFile _zipFile;
        private string _zipFilePath;

        public ICollection<string> EntryFileNames
        {
            get
            {
                // The prefix match ignores case and leaves out the bare folder entry; for example
                // "Source/App.msi" becomes "App.msi", because the prefix length is cut whatever
                // its case.
                var list = _zipFile.Entries
                    .Where(e => e.FileName.ToLower().StartsWith(SOURCE_FOLDER_NAME) && !e.FileName.ToLower().Equals(SOURCE_FOLDER_NAME))
                    .Select(e => e.FileName.Substring(SOURCE_FOLDER_NAME.Length))
                    .ToList();
                return list;
            }
        }

        public void Read(string zipFilePath)
        {
            _zipFile = ZipFile.Read(zipFilePath);
            _zipFilePath = zipFilePath;
        }

        public string GetSearchFile(ICollection<string> fileNameList, string searchTag, string environment)
        {
            if (string.IsNullOrEmpty(searchTag) || fileNameList == null)
            {
                return null;
            }
            // Example: tag "Pilot" and environment "Test" give "pilottest.msi", so a listed name
            // such as "x/PilotTest.msi" matches ignoring case; the first match is returned, or
            // null when none matches.
            var expectedFileName = string.Format("{0}{1}.msi", searchTag.ToLower(), environment.ToLower());
            return fileNameList.FirstOrDefault(f => f.ToLower().Contains(expectedFileName));
        }

        public void Unzip()
        {
            var entries = _zipFile.Entries
                                  .Where(e => e.FileName.ToLower().StartsWith(SOURCE_FOLDER_NAME) && !e.FileName.ToLower().Equals(SOURCE_FOLDER_NAME))
                                  .ToList();

            var targetDirectory = Path.GetDirectoryName(_zipFilePath);

            // A first pass checks every entry, so one bad entry throws before any file is written.
            entries.ForEach(entry =>
            {
                var relativeName = entry.FileName.Substring(SOURCE_FOLDER_NAME.Length);
                if (!IsInsideDirectory(targetDirectory, relativeName))
                {
                    throw new IOException(string.Format("Archive entry '{0}' would be extracted outside of the target directory.", entry.FileName));
                }
            });

            entries.ForEach(entry =>
            {
                // Renaming the entry strips the "source/" prefix so the file lands directly in the
                // archive's own directory, replacing any existing file.
                entry.FileName = entry.FileName.Substring(SOURCE_FOLDER_NAME.Length);
                entry.Extract(targetDirectory, ExtractExistingFileAction.OverwriteSilently);
            });
        }

        private static bool IsInsideDirectory(string directory, string relativeName)
        {
            // An empty directory (an archive path with no folder part) resolves against the
            // current directory; the added trailing separator stops a sibling such as "C:\out2"
            // from matching the base "C:\out".
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            var targetFull = Path.GetFullPath(Path.Combine(baseFull, relativeName.Replace('/', Path.DirectorySeparatorChar)));
            // The comparison ignores case; a name like "../x" resolves above the base and returns
            // false.
            return targetFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        public void Dispose()
        {
            _zipFile?.Dispose();
        }
    }
}
