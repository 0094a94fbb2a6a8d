using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Applies one import's writes to a single database, each write in its own committed
    /// transaction.
    /// </summary>
    internal class Importer : IImporter, IDisposable
    {
        private readonly IServerStorage _storage;
        private readonly IFileArchive _fileArchive;
        private readonly ITransactionStorage _transactionStorage;

        public Importer(IServerStorage storage, IFileArchive fileArchive, ITransactionStorage transactionStorage)
        {
            if (storage == null)
            {
                throw new ArgumentNullException("storage");
            }

            if (fileArchive == null)
            {
                throw new ArgumentNullException("fileArchive");
            }

            if (transactionStorage == null)
            {
                throw new ArgumentNullException("transactionStorage");
            }

            _storage = storage;
            _fileArchive = fileArchive;
            _transactionStorage = transactionStorage;
        }

        public void Dispose()
        {
            // An empty transaction is committed before the storage is disposed; the storage is
            // disposed after it, and it is not reached if the commit throws.
            using (var t = _transactionStorage.BeginTransaction())
            {
                t.Commit();
            }

            _storage.Dispose();
        }

        public void UpsertPerson(DPerson person)
        {
            if (person == null)
            {
                throw new ArgumentNullException("person");
            }

            using (var t = _transactionStorage.BeginTransaction())
            {
                // Each imported person gets a hash of a fresh random GUID, so imported passwords
                // cannot be known until they are reset.
                var hash = PasswordEx.CreateHash(Guid.NewGuid().ToString());
                _storage.UpdatePerson(person, hash);
                t.Commit();
            }
        }

        public void CreateOrganisationUnit(DOrganisationUnit organisationUnit)
        {
            if (organisationUnit == null)
            {
                throw new ArgumentNullException("organisationUnit");
            }

            using (var t = _transactionStorage.BeginTransaction())
            {
                _storage.UpdateOrganisationUnit(organisationUnit);
                t.Commit();
            }
        }

        public void UpsertType(MType type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            using (var transaction = _transactionStorage.BeginTransaction())
            {
                var metadata = _storage.LoadMetadata();

                // Upsert by Id: any existing type with the same Id is replaced, and the new type
                // goes last in the list.
                var oldType = metadata.Types.FirstOrDefault(ot => ot.Id == type.Id);
                if (oldType != null)
                {
                    metadata.Types.Remove(oldType);
                }
                metadata.Types.Add(type);

                // Сортировка типов должна быть уникальной!
                var typeSorts = metadata
                                     .Types
                                     .Where(t => !t.IsDeleted)
                                     .Select(t => t.Sort)
                                     .ToList();
                // Among non-deleted types, Sort values must be unique, for example sorts 1, 2, 2
                // are rejected; deleted types are not checked.
                if (typeSorts.Distinct().Count() != typeSorts.Count())
                {
                    throw new PilotServerException("MType Sort contains duplicates");
                }

                // Names are compared lower-case, so "Doc" and "doc" count as duplicates; a null
                // Name throws here.
                var typeNames = metadata.Types
                    .Where(t => !t.IsDeleted)
                    .Select(t => t.Name.ToLower())
                    .ToList();
                foreach (var typeName in typeNames)
                {
                    if (typeNames.Count(x => x == typeName) > 1)
                    {
                        throw new PilotServerException(string.Format("Type {0} is duplicated", typeName));
                    }
                }

                // Only the incoming type's attributes are checked for duplicate names,
                // case-insensitively.
                var attributeNames = type.Attributes.Select(a => a.Name.ToLower()).ToList();
                if (attributeNames.Distinct().Count() != attributeNames.Count)
                {
                    foreach (var attributeName in attributeNames)
                    {
                        if (attributeNames.Count(x => x == attributeName) > 1)
                        {
                            throw new PilotServerException(
                                string.Format("Attribute '{0}' is duplicated. Type '{1}'", attributeName, type.Name));
                        }
                    }
                }

                // Nothing is saved if any check throws, because the transaction is disposed
                // without a commit.
                _storage.UpdateMetadata(metadata);
                transaction.Commit();
            }
        }

        public void UpsertObject(DObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            using (var t = _transactionStorage.BeginTransaction())
            {
                _storage.UpdateObject(obj);
                t.Commit();
            }
        }

        /// <summary>
        /// File chunks and archive moves run outside any storage transaction.
        /// </summary>
        public void PutFileChunk(Guid id, byte[] buffer, long pos)
        {
            _fileArchive.PutFileChunk(id, buffer, pos);
        }

        public void PutFileInArchive(DFileBody fileBody)
        {
            _fileArchive.PutFileInArchive(fileBody);
        }

        public DObject GetRootObject()
        {
            return _storage.LoadObject(DObject.RootId);
        }

        public DMetadata GetMetadata()
        {
            return _storage.LoadMetadata();
        }

        public long GetDatabaseVersion()
        {
            return _storage.GetDatabaseVersion();
        }

        public Guid GetDatabaseId()
        {
            return _storage.GetDatabaseId();
        }

        public DObject GetTasksRootObject()
        {
            return _storage.LoadObject(DObject.TaskRootId);
        }

        public void UpdateState(IEnumerable<MUserState> states)
        {
            if (states == null)
            {
                throw new ArgumentNullException("states");
            }

            using (var t = _transactionStorage.BeginTransaction())
            {
                // Metadata is loaded twice so the edited copy m2 can be validated against the
                // unchanged copy m1.
                var m1 = _storage.LoadMetadata();
                var m2 = _storage.LoadMetadata();
                // The given states replace all existing user states; an empty sequence clears
                // them.
                m2.UserStates.Clear();
                m2.UserStates.AddRange(states);

                MetadataValidator.Check(m2, m1);

                _storage.UpdateMetadata(m2);
                t.Commit();
            }
        }
    }
}
