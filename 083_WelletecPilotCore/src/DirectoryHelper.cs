using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Folder work and the layout of a file archive. A file body is stored under its id in two
    /// levels of folders named after the first four hex digits of the id:
    /// &lt;root&gt;/ab/cd/abcd1234-.... The same layout is used for S3 keys, with '/' as separator.
    /// Other folders in the root (temp, markers) are not part of the layout.
    /// </summary>
    public static class DirectoryHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DirectoryHelper));

        private const int LEVEL_NAME_LENGTH = 2;
        private const char S3_SEPARATOR = '/';

        /// <summary>
        /// Full path of the file with the given id in the archive rooted at rootFolder.
        /// </summary>
        public static string GetFileArchivePath(Guid id, string rootFolder)
        {
            var (first, second) = GetLevels(id);
            return Path.Combine(rootFolder, first, second, id.ToString());
        }

        /// <summary>
        /// S3 key of the file with the given id under the prefix rootFolder (which may be empty).
        /// </summary>
        public static string GetFileArchivePathS3(Guid id, string rootFolder)
        {
            var (first, second) = GetLevels(id);
            var key = first + S3_SEPARATOR + second + S3_SEPARATOR + id;
            if (string.IsNullOrEmpty(rootFolder))
                return key;
            return rootFolder.TrimEnd(S3_SEPARATOR, '\\') + S3_SEPARATOR + key;
        }

        /// <summary>
        /// Paths of the files stored in the archive layout under rootFolder; files in other
        /// folders of the root (such as temp) are not listed. A missing root gives nothing.
        /// </summary>
        public static IEnumerable<string> EnumerateFileArchive(string rootFolder)
        {
            if (!Directory.Exists(rootFolder))
                return Enumerable.Empty<string>();

            return Directory.EnumerateDirectories(rootFolder)
                .Where(IsLevelFolder)
                .SelectMany(Directory.EnumerateDirectories)
                .Where(IsLevelFolder)
                .SelectMany(Directory.EnumerateFiles);
        }

        /// <summary>
        /// Creates the folder and its parents. Returns false when it cannot be created, or throws
        /// the error if throwOnError is set.
        /// </summary>
        public static bool CreateDirectory(string path, bool throwOnError = false)
        {
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception e) when (!throwOnError && (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException))
            {
                Logger.Error($"Can not create the folder {path}", e);
                return false;
            }
        }

        /// <summary>
        /// Deletes the folder with all it holds, read-only files too. A missing folder is not an
        /// error.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            if (!Directory.Exists(path))
                return;
            RemoveReadOnlyFlagFromFilesInDirectory(path);
            Directory.Delete(path, true);
        }

        /// <summary>
        /// Clears the read-only attribute of every file in the folder and its subfolders.
        /// </summary>
        public static void RemoveReadOnlyFlagFromFilesInDirectory(string path)
        {
            foreach (var file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
            {
                var attributes = File.GetAttributes(file);
                if ((attributes & FileAttributes.ReadOnly) != 0)
                    File.SetAttributes(file, attributes & ~FileAttributes.ReadOnly);
            }
        }

        private static (string, string) GetLevels(Guid id)
        {
            var name = id.ToString("N");
            return (name.Substring(0, LEVEL_NAME_LENGTH), name.Substring(LEVEL_NAME_LENGTH, LEVEL_NAME_LENGTH));
        }

        private static bool IsLevelFolder(string path)
        {
            var name = Path.GetFileName(path);
            return name.Length == LEVEL_NAME_LENGTH && name.All(Uri.IsHexDigit);
        }
    }
}
