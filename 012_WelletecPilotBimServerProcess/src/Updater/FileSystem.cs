/*
 * Passes the update code's existence checks, deletions and renames straight to System.IO.File.
 * RenameFile uses File.Move, which throws if the target name already exists.
 */
using System.IO;

namespace Welletec.Pilot.BimServer.Process.Updater
{
    class FileSystem : IFileSystem
    {
        public bool FileExists(string filename)
        {
            return File.Exists(filename);
        }

        public void DeleteFile(string filename)
        {
            File.Delete(filename);
        }

        public void RenameFile(string oldName, string newName)
        {
            File.Move(oldName, newName);
        }
    }
}
