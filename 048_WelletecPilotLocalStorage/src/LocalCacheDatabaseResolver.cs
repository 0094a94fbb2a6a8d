/*
 * Resolves every database question to one fixed local storage file. The id comes from the file
 * name, the person is read from the storage, and the URL, id, user and person arguments are
 * ignored.
 */
using System;
using System.IO;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.LocalStorage
{
    public class LocalCacheDatabaseResolver : IDatabaseResolver
    {
        private readonly string _storageFilePath;

        public LocalCacheDatabaseResolver(string storageFilePath)
        {
            _storageFilePath = storageFilePath;
        }

        public Guid GetDatabaseId(string url)
        {
            // The file name without its extension must parse as a Guid; otherwise the Guid
            // constructor throws FormatException.
            return new Guid(Path.GetFileNameWithoutExtension(_storageFilePath));
        }

        public int GetPersonId(string personUrl)
        {
            // Opens the storage for each call and disposes it once the current person's id has
            // been read.
            using (var localStorage = new LocalStorage(_storageFilePath))
            {
                var person = localStorage.CurrentPerson();
                return person.Id;
            }
        }

        public string CreateDatabasePath(Guid databaseId, string username, int personId)
        {
            return _storageFilePath;
        }

        public string CreateFileStorageDatabasePath(Guid databaseId, string username, int personId)
        {
            // Replace swaps every occurrence of the database extension text anywhere in the path,
            // not only a trailing one.
            return _storageFilePath.Replace(SpecialDirectoryProvider.DatabaseFileExtension, SpecialDirectoryProvider.FileStorageDatabaseFileExtension);
        }

        public void Initialized(string serverUrl, Guid databaseId, string personUrl, int personId)
        {
            
        }
    }
}
