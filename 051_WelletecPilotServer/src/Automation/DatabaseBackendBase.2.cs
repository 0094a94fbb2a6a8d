/*
 * Serves database-wide data to the data modifier: types and user states from the metadata type
 * cache, people, organisation units, metadata, object security and subscribers. Each of these is
 * passed straight through from IDatabase. Objects are read through the database caching layer.
 * Every synchronous method blocks on its async version, so an override of an async method also
 * changes the matching synchronous call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server.Automation
{
    class DatabaseBackendBase : IDatabaseBackend
    {
        /// <summary>
        /// Protected so that subclasses can reach the database directly.
        /// </summary>
        protected readonly IDatabase _database;
        private readonly IFileStorageHandler _fileStorageHandler;

        public DatabaseBackendBase(IDatabase database, IFileStorageHandler fileStorageHandler)
        {
            _database = database;
            _fileStorageHandler = fileStorageHandler;
        }

        public Guid GetDatabaseId()
        {
            return _database.DatabaseId;
        }

        /// <summary>
        /// Returns the type cache's dictionary, keyed by type id.
        /// </summary>
        public IReadOnlyDictionary<int, INType> GetTypes()
        {
            return _database.MetadataStorage.TypesCache.Types;
        }

        public IReadOnlyDictionary<Guid, INUserState> GetUserStates()
        {
            return _database.MetadataStorage.TypesCache.UserStates;
        }

        public IReadOnlyDictionary<int, INPerson> GetPeople()
        {
            return _database.People;
        }

        public IReadOnlyDictionary<int, INOrganisationUnit> GetOrganisationUnits()
        {
            return _database.OrganisationUnits;
        }

        public INMetadata GetMetadata()
        {
            return _database.Metadata;
        }

        /// <summary>
        /// Virtual, and it calls the virtual GetObjectAsync, so a subclass that overrides only the
        /// async read also affects this path.
        /// </summary>
        public virtual INObject GetObject(Guid id)
        {
            return GetObjectAsync(id).GetAwaiter().GetResult();
        }

        public virtual async Task<INObject> GetObjectAsync(Guid id)
        {
            return await _database.CachingLayer.GetObjectAsync(id);
        }

        public IObjectSecurity GetObjectSecurity()
        {
            return _database.ObjectSecurity;
        }

        public IFileStorageHandler GetFileStorageHandler()
        {
            return _fileStorageHandler;
        }

        public IReadOnlyCollection<int> GetSubscribers(INObject obj)
        {
            return GetSubscribersAsync(obj).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Subscriber ids come from DatabaseLogic for this database and object.
        /// </summary>
        public async Task<IReadOnlyCollection<int>> GetSubscribersAsync(INObject obj)
        {
            return await DatabaseLogic.GetSubscribersAsync(_database, obj);
        }
    }
}
