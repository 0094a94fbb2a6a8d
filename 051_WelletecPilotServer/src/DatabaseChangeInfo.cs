/*
 * Collects the effects of one database change: file body ids to delete, kept in arrival order with
 * duplicates, and object changes keyed by the new object's Id, so a later change for the same Id
 * replaces the earlier one.
 */
using Welletec.Pilot.Core;
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal class DatabaseChangeInfo
    {
        private readonly List<Guid> _fileBodiesToDelete = new List<Guid>();
        public IEnumerable<Guid> FileBodiesToDelete { get { return _fileBodiesToDelete; } }

        private readonly Dictionary<Guid, DChange> _changedObjects = new Dictionary<Guid, DChange>();
        public IEnumerable<Guid> ChangedObjectsIds { get { return _changedObjects.Keys; } }

        public IEnumerable<DChange> ChangedObjects { get { return _changedObjects.Values; } }

        public void AddFileBodiesToDelete(IEnumerable<Guid> fileBody)
        {
            _fileBodiesToDelete.AddRange(fileBody);
        }

        internal void AddChangedObject(DObject old, DObject @new, long changesetId)
        {
            var change = new DChange(old, @new);
            // Stamps the changeset id onto the change's new side before storing it.
            change.New.LastChange = changesetId;
            _changedObjects[@new.Id] = change;
        }
    }
}
