/*
 * Declares a factory that returns a file system provider, and a provider that extends the core
 * interface with child-node listing filtered by file extension and by whether network folders are
 * shown.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.FileProvider
{
    public interface IFileSystemProviderFactory
    {
        IFileSystemProvider GetFileSystemProvider();
    }

    public interface IFileSystemProvider : Core.IFileSystemProvider
    {
        IEnumerable<FileSystemNode> GetChildNodes(FileSystemNode node, string fileExtensionFilter, bool showNetworkFolders);
    }
}
