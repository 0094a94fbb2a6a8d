/*
 * Applies an import's writes to one database's storage and file archive, turning the synchronous
 * IImporter calls into asynchronous storage calls by blocking on each task. Writes go through the
 * storage pool's writer callbacks, where type and user-state changes are loaded, validated and
 * saved as whole metadata. Reads of metadata, root objects, version and id go through the pool's
 * reader. Exceptions surface unwrapped, because GetAwaiter().GetResult() rethrows the original
 * exception rather than an AggregateException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    internal class Importer : IImporter, IDisposable
    {
        private readonly IServerStoragePool _storage;
        private readonly IFileArchiveAsync _fileArchive;

        public Importer(string databaseName, IServerStoragePool storage, IFileArchiveAsync fileArchive)
        {
            // Storage and file archive are required; the database name is stored without any
            // check.
            if (storage == null)
            {
                throw new ArgumentNullException("storage");
            }

            if (fileArchive == null)
            {
                throw new ArgumentNullException("fileArchive");
            }

            DatabaseName = databaseName;
            _storage = storage;
            _fileArchive = fileArchive;
        }

        public string DatabaseName { get; }

        public void Dispose()
        {
            // The storage belongs to the database; the database manager restarts or detaches it.
        }

        public void UpsertPerson(DPerson person)
        {
            if (person == null)
            {
                throw new ArgumentNullException("person");
            }

            // The password hash is built from a newly generated GUID string, not from anything in
            // the imported person.
            var hash = PasswordEx.CreateHash(Guid.NewGuid().ToString());
            _storage.UseWriterAsync(w => w.UpdatePersonAsync(person, hash)).GetAwaiter().GetResult();
        }

        public void CreateOrganisationUnit(DOrganisationUnit organisationUnit)
        {
            if (organisationUnit == null)
            {
                throw new ArgumentNullException("organisationUnit");
            }

            _storage.UseWriterAsync(w => w.UpdateOrganisationUnitAsync(organisationUnit)).GetAwaiter().GetResult();
        }

        public void UpsertType(MType type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            _storage.UseWriterAsync(async writer =>
            {
                var metadata = await writer.LoadMetadataAsync();

                // Matching on Id turns the add into a replace; only the first match is removed,
                // and the new type goes to the end of the list.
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
                // Deleted types are left out, so they may share a Sort value. For example, live
                // sorts 1, 2, 2 give 2 distinct values out of 3, and the whole update is refused
                // before anything is saved.
                if (typeSorts.Distinct().Count() != typeSorts.Count())
                {
                    throw new PilotServerException("MType Sort contains duplicates");
                }

                // Names are compared in lower case among live types only, so "Document" and
                // "document" clash; the first duplicate found is reported in lower case.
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

                // Only the incoming type's attributes are checked, ignoring case; the Distinct
                // pre-check skips the per-name scan when there is no duplicate.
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

                // Reached only when every check passed; a throw above means this call saves no
                // metadata.
                await writer.UpdateMetadataAsync(metadata);
            }).GetAwaiter().GetResult();
        }

        public void UpsertObject(DObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            _storage.UseWriterAsync(async w =>
            {
                // An object stored before is overwritten at its stored last change.
                var stored = await w.LoadObjectsAsync(new[] { obj.Id });
                // An object not found in storage is written with last change 0.
                await w.UpdateObjectAsync(new DChange(null, obj), stored.FirstOrDefault()?.LastChange ?? 0);
            }).GetAwaiter().GetResult();
        }

        public void PutFileChunk(Guid id, byte[] buffer, long pos)
        {
            // Passed straight to the file archive, with no check of id, buffer or position.
            _fileArchive.PutFileChunkAsync(id, buffer, pos).GetAwaiter().GetResult();
        }

        public void PutFileInArchive(DFileBody fileBody)
        {
            _fileArchive.PutFileInArchiveAsync(fileBody).GetAwaiter().GetResult();
        }

        public DObject GetRootObject()
        {
            // Reads use the pool's reader rather than a writer callback.
            return _storage.Reader.LoadObjectAsync(DObject.RootId).GetAwaiter().GetResult();
        }

        public DMetadata GetMetadata()
        {
            return _storage.Reader.LoadMetadataAsync().GetAwaiter().GetResult();
        }

        public long GetDatabaseVersion()
        {
            return _storage.Reader.GetDatabaseVersionAsync().GetAwaiter().GetResult();
        }

        public Guid GetDatabaseId()
        {
            return _storage.Reader.GetDatabaseIdAsync().GetAwaiter().GetResult();
        }

        public DObject GetTasksRootObject()
        {
            return _storage.Reader.LoadObjectAsync(DObject.TaskRootId).GetAwaiter().GetResult();
        }

        public void UpdateState(IEnumerable<MUserState> states)
        {
            if (states == null)
            {
                throw new ArgumentNullException("states");
            }

            _storage.UseWriterAsync(async writer =>
            {
                // Metadata is loaded twice so the edited copy can be validated against an unchanged one.
                var originalMetadata = await writer.LoadMetadataAsync();
                var editedMetadata = await writer.LoadMetadataAsync();
                // Clear followed by AddRange replaces the whole list, so states missing from the
                // argument are dropped, and an empty argument leaves no user states.
                editedMetadata.UserStates.Clear();
                editedMetadata.UserStates.AddRange(states);

                MetadataValidator.Check(editedMetadata, originalMetadata);

                // Saved only after MetadataValidator.Check returns.
                await writer.UpdateMetadataAsync(editedMetadata);
            }).GetAwaiter().GetResult();
        }
    }
}
