/*
 * Keeps the objects loaded for an import, keyed by id, and answers whether an import target
 * exists, is deleted, or blocks the import. SetObjects must run before any query, because the
 * dictionary is null until then. Duplicate ids passed to SetObjects make ToDictionary throw
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.DocumentImport;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Resources = Welletec.Pilot.Client.Properties.Resources;
using AccessCalculator = Welletec.Pilot.Core.AccessCalculator;

namespace Welletec.Pilot.Client.ProjectImport
{
    public class LoadedObjectsManager : ILoadedObjectsManager
    {
        protected Dictionary<Guid, IObject> _loadedObjects;

        public IObject GetObject(Guid id)
        {
            // Returns null for an unknown id; the checks below give false for it.
            return _loadedObjects.TryGetValue(id, out var obj) ? obj : null;
        }

        public bool IsObjectDeleted(Guid id)
        {
            if (!_loadedObjects.TryGetValue(id, out var obj))
                return false;
            return obj.IsDeleted;
        }

        /// <summary>
        /// An unknown id gives false. Checks run in order: aborted synchronization throws even for
        /// deleted objects, deleted gives false, an object in the recycle bin throws with a restore
        /// recommendation, a non-existent data state gives false, and forbidden access throws. Only
        /// then is the result true.
        /// </summary>
        public bool IsObjectExists(Guid id)
        {
            if (!_loadedObjects.TryGetValue(id, out var obj))
                return false;
            if (obj.SynchronizationState == SynchronizationState.SynchronizationAborted)
                throw new ImportException(string.Format(Resources.UnableToImportRejectedChangesFormat, obj.Title));

            if (obj.IsDeleted)
                return false;

            if (obj.IsInRecycleBin)
                throw new ImportException(string.Format(Resources.ObjectIsInRecycleBinFormatString, obj.Title), "",
                    Resources.RestoreObjectIfPossible);

            if (obj.DataState == DataState.NonExistent)
                return false;

            if (AccessCalculator.IsForbidden(obj.Source))
                throw new ImportException(string.Format(Resources.AccessDeniedToObjectStringFormat, obj.Id));

            return true;
        }

        public void SetObjects(IList<IObject> loadedObjects)
        {
            _loadedObjects = loadedObjects.ToDictionary(x => x.Id, x => x);
        }
    }
}
