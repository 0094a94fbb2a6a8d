/*
 * Tracks the file and directory paths currently in use as two string sets, with add and remove
 * methods for each kind.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.BimViewer
{
    public interface IFilesInUseContainer
    {
        HashSet<string> GetFilesInUse();
        HashSet<string> GetDirectoriesInUse();
        void AddFileInUse(string filePath);
        void RemoveFileInUse(string filePath);
        void AddDirectoryInUse(string directoryPath);
        void RemoveDirectoryInUse(string directoryPath);
    }
}
