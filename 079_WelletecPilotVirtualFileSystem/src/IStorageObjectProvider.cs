using System;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem
{
    /// <summary>
    /// Storage object provider return IStorageObject/IStorageDirectory using absolute path
    /// </summary>
    public interface IStorageObjectProvider
    {
        /// <summary>
        /// Without an id, returns the storage root path.
        /// </summary>
        string GetStoragePath();
        string GetStoragePath(Guid objId);
        /// <summary>
        /// Get storage item using absolute path
        /// </summary>
        /// <typeparam name="T">Type of returned item</typeparam>
        /// <param name="absolutePath">Absolute path of object</param>
        /// <param name="factory">Function for creating item using Native directory and dir path</param>
        T GetStorageItem<T>(string absolutePath, Func<IObject, ProjectFileState, string, T> factory);
    }
}
