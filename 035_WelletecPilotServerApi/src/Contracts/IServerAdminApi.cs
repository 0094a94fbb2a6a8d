using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// The synchronous form of IServerAdminAsyncApi, as the server serves it (method X runs XAsync).
    /// </summary>
    public interface IServerAdminApi
    {
        IEnumerable<FileSystemNode> GetFileSystemNodes(FileSystemNode parent, string fileExtensionFilter, bool showNetworkFolders);
        void RenameFolder(string oldPath, string newPath);
        void DeleteFolder(string path);
        void CreateFolder(string path);
        long GetFreeSpace(string path);
        string GetParentFolder(string filePath);
    }
}
