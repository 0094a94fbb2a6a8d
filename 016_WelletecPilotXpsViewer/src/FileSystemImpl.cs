/*
 * Implements the updater's IFileSystem contract as a thin pass-through to System.IO, so the
 * updater's file work runs against the real disk. Each method forwards its arguments unchanged and
 * lets System.IO exceptions reach the caller.
 */
using System.IO;
using Welletec.Pilot.Updater.Interface;

namespace Welletec.Pilot.XpsViewer
{
    public class FileSystemImpl : IFileSystem
    {
        public string CombinePath(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        public bool IsFileExists(string path)
        {
            return File.Exists(path);
        }

        public bool IsDirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public Stream CreateFile(string path)
        {
            // File.Create overwrites an existing file, and the caller owns the returned stream and
            // must dispose it.
            return File.Create(path);
        }

        public DirectoryInfo CreateDirectory(string path)
        {
            return Directory.CreateDirectory(path);
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
        }

        public void DeleteDirectory(string path)
        {
            // This is a non-recursive delete, so System.IO throws an IOException if the directory
            // still holds entries.
            Directory.Delete(path);
        }

        public string[] GetUpdatePackageFileNames(string path)
        {
            // A missing folder yields an empty array instead of an exception. Otherwise every file
            // in the folder is returned as a full path, with no filtering by extension.
            if (!Directory.Exists(path))
                return new string[0];

            return Directory.GetFiles(path);
        }

        public void RenameFile(string oldName, string newName)
        {
            File.Move(oldName, newName);
        }

        public string CombinePath(params string[] values)
        {
            return Path.Combine(values);
        }

        public string CombinePath(string path1, string path2, string path3)
        {
            return Path.Combine(path1, path2, path3);
        }
    }
}
