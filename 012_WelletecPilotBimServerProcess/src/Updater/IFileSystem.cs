/*
 * File existence check, delete and rename, behind an interface.
 */
namespace Welletec.Pilot.BimServer.Process.Updater
{
    internal interface IFileSystem
    {
        bool FileExists(string filename);

        void DeleteFile(string filename);

        void RenameFile(string oldName, string newName);
    }
}
