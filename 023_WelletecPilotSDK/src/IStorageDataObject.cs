
/*
 * Pairs a data object with its storage path, its storage state and a directory flag. These come
 * from GetStorageObjects.
 */
namespace Welletec.Pilot.SDK
{
    public interface IStorageDataObject
    {
        IDataObject DataObject { get; }
        string Path { get; }
        StorageObjectState State { get; }
        bool IsDirectory { get; }
    }
}
