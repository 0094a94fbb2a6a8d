using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Welletec.Pilot.Client.Controls.ExtensionsExplorer
{
    /// <summary>
    /// Reads an extension package (a zip archive): the paths of its files, and one file extracted
    /// to a folder of its own under the temp folder for an info extractor to read.
    /// </summary>
    internal static class ZipExtensionHelper
    {
        public static IEnumerable<string> GetFileEntries(string zipFilePath)
        {
            using (var archive = ZipFile.OpenRead(zipFilePath))
            {
                // Folder entries have an empty name and are skipped.
                return archive.Entries.Where(e => !string.IsNullOrEmpty(e.Name)).Select(e => e.FullName).ToList();
            }
        }

        /// <summary>
        /// Returns the extracted file's path, or null when the archive has no such entry.
        /// </summary>
        public static string ExtractExtensionInfoFile(string zipFilePath, string entryPath)
        {
            using (var archive = ZipFile.OpenRead(zipFilePath))
            {
                var entry = archive.GetEntry(entryPath);
                if (entry == null)
                    return null;

                var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                Directory.CreateDirectory(folder);
                var filePath = Path.Combine(folder, entry.Name);
                entry.ExtractToFile(filePath);
                return filePath;
            }
        }
    }
}
