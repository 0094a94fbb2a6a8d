/*
 * Adapts an existing IDatabaseBackend for MEF composition. The wrapper is exported under the
 * IDatabaseBackend contract, and every member forwards straight to the backend given to the
 * constructor and returns its result unchanged, so parts composed through the export see exactly
 * the wrapped backend's data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server.Extensions.Export
{
    /// <summary>
    /// The Export attribute makes this wrapper discoverable as an IDatabaseBackend part in a
    /// System.ComponentModel.Composition catalog.
    /// </summary>
    [Export(typeof(IDatabaseBackend))]
    class DatabaseBackendExport : IDatabaseBackend
    {
        private readonly IDatabaseBackend _backend;

        public DatabaseBackendExport(IDatabaseBackend backend)
        {
            _backend = backend;
        }

        public Guid GetDatabaseId()
        {
            return _backend.GetDatabaseId();
        }

        public IReadOnlyDictionary<int, INType> GetTypes()
        {
            return _backend.GetTypes();
        }

        public IReadOnlyDictionary<int, INPerson> GetPeople()
        {
            return _backend.GetPeople();
        }

        public IReadOnlyDictionary<int, INOrganisationUnit> GetOrganisationUnits()
        {
            return _backend.GetOrganisationUnits();
        }

        public INMetadata GetMetadata()
        {
            return _backend.GetMetadata();
        }

        public INObject GetObject(Guid id)
        {
            return _backend.GetObject(id);
        }

        /// <summary>
        /// Returns the wrapped task itself rather than awaiting it, so completion and faults come
        /// straight from the underlying backend.
        /// </summary>
        public Task<INObject> GetObjectAsync(Guid id)
        {
            return _backend.GetObjectAsync(id);
        }

        public IObjectSecurity GetObjectSecurity()
        {
            return _backend.GetObjectSecurity();
        }

        public IFileStorageHandler GetFileStorageHandler()
        {
            return _backend.GetFileStorageHandler();
        }

        public IReadOnlyCollection<int> GetSubscribers(INObject obj)
        {
            return _backend.GetSubscribers(obj);
        }
    }
}
