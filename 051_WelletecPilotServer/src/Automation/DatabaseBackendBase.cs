/*
 * Read-only facade over an IDatabase for the modifier. Types and user states come from the
 * metadata type cache; people, organisation units and metadata come from the database; objects
 * come from its caching layer; subscribers come from DatabaseLogic. Each synchronous method blocks
 * on its async counterpart with GetAwaiter().GetResult(), which rethrows the original exception
 * rather than an AggregateException. The object reads are virtual, so a subclass can check what is
 * returned.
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
        /// Goes through the virtual GetObjectAsync, so overriding the async read also changes this
        /// one.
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
        /// Subscriber ids are computed by DatabaseLogic against the wrapped database;
        /// GetSubscribers blocks on this call.
        /// </summary>
        public async Task<IReadOnlyCollection<int>> GetSubscribersAsync(INObject obj)
        {
            return await DatabaseLogic.GetSubscribersAsync(_database, obj);
        }
    }
}
