using System;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// The local storage as the SDK objects see it: its folder, an object's folder in it, and the
    /// item at a path.
    /// </summary>
    public interface IStorageDataObjectProvider
    {
        string GetStoragePath();
        string GetStoragePath(Guid objId);
        IStorageDataObject GetStorageItem(string absolutePath);
    }
}
