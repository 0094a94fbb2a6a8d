/*
 * Puts the updater's file work behind one interface: combining paths, checking, creating, deleting
 * and renaming files and directories, and listing update package file names.
 */
using System.IO;

namespace Welletec.Pilot.Updater.Interface
{
    public interface IFileSystem
    {
        string CombinePath(string path1, string path2);

        string CombinePath(params string[] values);

        bool IsFileExists(string path);

        bool IsDirectoryExists(string path);

        Stream CreateFile(string path);

        DirectoryInfo CreateDirectory(string path);

        void DeleteFile(string path);

        void DeleteDirectory(string path);

        string[] GetUpdatePackageFileNames(string path);

        void RenameFile(string oldName, string newName);
    }
}
