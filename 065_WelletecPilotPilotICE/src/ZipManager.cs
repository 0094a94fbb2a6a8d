/*
 * Uses DotNetZip to pack a directory into a zip with no compression, and to unpack an archive into
 * a directory. CompressToZip disposes its ZipFile after saving and clears the field, so the next
 * call creates a fresh one. Unzip first checks that every entry's resolved path lies under the
 * output directory, then creates the directory and extracts, overwriting existing files. The
 * one-argument Unzip uses the path stored by SetCurrentFile, so that must be called first.
 */
using Welletec.Pilot.Client.ZipManager;
using Ionic.Zip;
using Ionic.Zlib;
using System;
using System.IO;
using System.Text;

namespace Welletec.Pilot.PilotICE
{
    public class ZipManager : IZipManager
    {
        private ZipFile _zipFile;
        private string _currentFile;

        public ZipManager()
        {
            _zipFile = new ZipFile();
        }
        public void CompressToZip(string name, string directory)
        {
            if (_zipFile == null)
                _zipFile = new ZipFile();

            try
            {
                // The using block disposes the field's instance. The finally block then clears it
                // even when saving throws, so the next call never reuses a disposed ZipFile.
                using (_zipFile)
                {
                    _zipFile.CompressionLevel = CompressionLevel.None;
                    // UTF-8 is applied only to entries whose names need it; other entries keep the
                    // default encoding.
                    _zipFile.AlternateEncoding = Encoding.UTF8;
                    _zipFile.AlternateEncodingUsage = ZipOption.AsNecessary;
                    _zipFile.AddDirectory(directory);
                    _zipFile.Save(name);
                }
            }
            finally
            {
                _zipFile = null;
            }
        }

        public void Unzip(string filepath, string outputDirectory)
        {
            using (var zipToUnpack = ZipFile.Read(filepath))
            {
                // Every entry is validated before the output directory is created or any file is
                // written, so a single bad entry stops the whole extraction.
                EnsureEntriesInsideDirectory(zipToUnpack, outputDirectory);
                Directory.CreateDirectory(outputDirectory);
                zipToUnpack.ExtractAll(outputDirectory, ExtractExistingFileAction.OverwriteSilently);
            }
        }

        private static void EnsureEntriesInsideDirectory(ZipFile zip, string outputDirectory)
        {
            var basePath = Path.GetFullPath(outputDirectory);
            // The trailing separator stops a sibling folder from passing the prefix test. Without
            // it, "C:\out" would be a prefix of "C:\output\x".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;

            foreach (var entry in zip)
            {
                // GetFullPath resolves ".." segments, so an entry "../x" under "C:\out\" becomes
                // "C:\x" and fails the test. The comparison ignores case.
                var target = Path.GetFullPath(Path.Combine(basePath, entry.FileName));
                if (!target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                    throw new IOException("Archive entry points outside of the target directory: " + entry.FileName);
            }
        }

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
