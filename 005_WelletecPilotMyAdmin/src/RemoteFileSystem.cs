/*
 * Exposes the synchronous folder operations of IServerAdminApi through IRemoteFileSystem. Each
 * member passes its arguments straight to the single IServerAdminApi given to the constructor and
 * returns its result unchanged. There is no connection check here, unlike RemoteAdminAsyncApi, so
 * failures come only from the inner API.
 */
using System;
using System.Collections.Generic;

using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.MyAdmin
{
    class RemoteFileSystem : IRemoteFileSystem
    {
        private readonly IServerAdminApi _serverAdminApi;

        public RemoteFileSystem(IServerAdminApi serverAdminApi)
        {
            // Rejects null at construction, so later members can use the field without their own
            // check.
            _serverAdminApi = serverAdminApi ?? throw new ArgumentNullException(nameof(serverAdminApi));
        }

        public IEnumerable<FileSystemNode> GetFileSystemNodes(FileSystemNode parent, string fileExtensionFilter, bool showNetworkFolders)
        {
            return _serverAdminApi.GetFileSystemNodes(parent, fileExtensionFilter, showNetworkFolders);
        }

        public void RenameFolder(string oldPath, string newPath)
        {
            _serverAdminApi.RenameFolder(oldPath, newPath);
        }

        public void DeleteFolder(string path)
        {
            _serverAdminApi.DeleteFolder(path);
        }

        public void CreateFolder(string path)
        {
            _serverAdminApi.CreateFolder(path);
        }

        public long GetFreeSpace(string path)
        {
            return _serverAdminApi.GetFreeSpace(path);
        }

        public string GetParentFolder(string path)
        {
            return _serverAdminApi.GetParentFolder(path);
        }
    }
}
