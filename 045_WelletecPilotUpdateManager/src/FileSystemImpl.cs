/*
 * Implements IFileSystem by passing each call straight to System.IO's Path, File and Directory, so
 * update code can be given another implementation. The virtual members can be overridden to change
 * existence checks, file listings and renames.
 */
using System.IO;
using Welletec.Pilot.Updater.Interface;

namespace Welletec.Pilot.UpdateManager
{
    public class FileSystemImpl: IFileSystem
    {
        public string CombinePath(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        public virtual bool IsFileExists(string path)
        {
            return File.Exists(path);
        }

        public virtual bool IsDirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public Stream CreateFile(string path)
        {
            return File.Create(path);
        }

        public DirectoryInfo CreateDirectory(string path)
        {
           return Directory.CreateDirectory(path);
        }

        public void DeleteFile(string path)
        {
            // File.Delete does nothing when the file is missing, so callers may skip the existence
            // check.
            File.Delete(path);
        }

        public void DeleteDirectory(string path)
        {
            // Non-recursive, so the folder must already be empty.
            Directory.Delete(path);
        }

        public virtual string[] GetUpdatePackageFileNames(string path)
        {
            // A missing folder yields an empty array instead of the exception Directory.GetFiles
            // would throw.
            if (!Directory.Exists(path))
                return new string[0];

            return Directory.GetFiles(path);
        }

        public virtual void RenameFile(string oldName, string newName)
        {
            // File.Move does not overwrite, so callers remove an existing target first, as
            // ClientUpdateManager.ReceiveDownload does.
            File.Move(oldName, newName);
        }

        public string CombinePath(string path1, string path2, string path3)
        {
            return Path.Combine(path1, path2, path3);
        }

        public string CombinePath(params string[] values)
        {
            return Path.Combine(values);
        }
    }
}
