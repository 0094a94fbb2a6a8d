/*
 * Starts loading developer extensions from a root path with one excluded path, system extensions
 * from a folder, or extensions under a root Guid.
 */
using System;

namespace Welletec.Pilot.Client.Extensions
{
    public interface IExtensionLoader
    {
        void StartLoadDeveloperExtensions(string rootPath, string excludePath);
        void StartLoadSystemExtensions(string rootFolder);
        void StartLoadExtensions(Guid rootId, bool clearUnusedExtFolders);
    }
}
