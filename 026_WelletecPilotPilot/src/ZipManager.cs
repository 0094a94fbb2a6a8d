/*
 * Zip archive helper behind IZipManager. It compresses a directory and extracts archives, using
 * the same name encoding both ways so entry names round-trip. The one-argument Unzip extracts the
 * file last given to SetCurrentFile, so SetCurrentFile has to be called first.
 */
using Welletec.Pilot.Client.ZipManager;
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Welletec.Pilot.Pilot
{
    public class ZipManager : IZipManager
    {
        private string _currentFile;
        public void CompressToZip(string pathToZip, string directoryToZip)
        {
            // The last argument false leaves the directory's own name out of entry paths.
            ZipFile.CreateFromDirectory(directoryToZip, pathToZip, CompressionLevel.Optimal, false, Encoding.GetEncoding(866));
        }

        /// <summary>
        /// Every entry is resolved to a full path and must lie inside the output directory,
        /// otherwise IOException is thrown. Entries extracted before that point stay on disk.
        /// Existing files are overwritten.
        /// </summary>
        public void Unzip(string filepath, string outputDirectory)
        {
            Directory.CreateDirectory(outputDirectory);
            var basePath = Path.GetFullPath(outputDirectory);
            // The trailing separator stops a sibling folder from passing the prefix test: for
            // output C:\out, a resolved path C:\outer\x does not start with C:\out\.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                basePath += Path.DirectorySeparatorChar;
            using (var archive = ZipFile.Open(filepath, ZipArchiveMode.Read, Encoding.GetEncoding(866)))
            {
                foreach (var entry in archive.Entries)
                {
                    var destinationName = Path.GetFullPath(Path.Combine(outputDirectory, entry.FullName));
                    if (!destinationName.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                        throw new IOException($"Archive entry '{entry.FullName}' is outside the destination directory.");
                    // An entry whose name ends in a separator has no file name and is created as a
                    // directory.
                    if (Path.GetFileName(destinationName).Length == 0)
                    {
                        Directory.CreateDirectory(destinationName);
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(destinationName));
                        entry.ExtractToFile(destinationName, true);
                        // Each extracted file's creation time is set from the entry's last write
                        // time.
                        File.SetCreationTime(destinationName, entry.LastWriteTime.DateTime);
                    }
                }
            }

        }
        /// <summary>
        /// Uses the path stored by SetCurrentFile; before that call it is null.
        /// </summary>
        public void Unzip(string outputDirectory)
        {
            Unzip(_currentFile, outputDirectory);
        }
        public void SetCurrentFile(string filePath)
        {
            _currentFile = filePath;
        }
    }
}
