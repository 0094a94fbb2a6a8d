/*
 * Adds two helpers to any IFileStorage: wrapping it in a FileStorageCached decorator, and opening
 * a file when it exists locally or creating it otherwise.
 */
using System.Security.Cryptography;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    public static class FileStorageExtensions
    {
        public static IFileStorage AsCached(this IFileStorage fileStorage)
        {
            return new FileStorageCached(fileStorage);
        }

        public static FileStorageStream OpenOrCreate(this IFileStorage fileStorage, INFile file)
        {
            // The choice depends only on file.Id; when the id has no local file, Create builds one
            // from the whole INFile.
            return fileStorage.Exists(file.Id) ? fileStorage.Open(file.Id) : fileStorage.Create(file);
        }
    }
}
