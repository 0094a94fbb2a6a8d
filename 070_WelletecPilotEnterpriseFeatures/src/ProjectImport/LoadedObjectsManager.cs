using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.ProjectImport;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using LocalizationResources = Welletec.Pilot.Client.LocalizationResources;

namespace Welletec.Pilot.EnterpriseFeatures.ProjectImport
{
    public interface ILoadedObjectsManager
    {
         IObject GetObject(Guid id);
         bool IsObjectDeleted(Guid id);
        /// <summary>
        /// true - object exists and it's not deleted, false - object not exists or permanently deleted.
        /// </summary>
        /// <returns>A value of true if object exists and it's not deleted, false - object not exists or permanently deleted </returns>
         bool IsObjectExists(Guid id);
    }

    /// <summary>
    /// Answers existence questions against the object list loaded before import; it holds the
    /// caller's list rather than a copy.
    /// </summary>
    public class LoadedObjectsManager : ILoadedObjectsManager
    {
        private readonly List<IObject> _loadedObjects;

        public LoadedObjectsManager(List<IObject> loadedObject)
        {
            _loadedObjects = loadedObject;
        }

        public IObject GetObject(Guid id)
        {
            return _loadedObjects.FirstOrDefault(o => o.Id.Equals(id));
        }

        /// <summary>
        /// Returns false for an id that was not loaded, as IsObjectExists does, so such an object
        /// is created rather than restored.
        /// </summary>
        public bool IsObjectDeleted(Guid id)
        {
            var result = _loadedObjects.FirstOrDefault(o => o.Id == id);
            if (result == null)
                return false;
            return result.IsDeleted;
        }
        
        /// <summary>
        /// Returns false for an id that was not loaded; rejected, recycle-bin and forbidden objects
        /// stop the import instead of returning false.
        /// </summary>
        public bool IsObjectExists(Guid id)
        {
            var obj = _loadedObjects.FirstOrDefault(o => o.Id == id);
            if (obj == null)
                return false;
            if (obj.SynchronizationState == SynchronizationState.Rejected)
            {
                throw new ImportException(
                    string.Format(LocalizationResources.UnableToImportRejectedChangesFormat, obj.Title));
            }
            // Deleted objects are checked before recycle-bin, so a deleted object returns false
            // even if it is also in the bin.
            if (obj.IsDeleted)
                return false;
            if (obj.IsInRecycleBin)
            {
                throw new ImportException(
                    string.Format(LocalizationResources.ObjectIsInRecycleBinFormatString, obj.Title),
                    "", LocalizationResources.RestoreObjectIfPossible);
            }
            // A publicly deleted object is treated as absent, so the caller creates it again.
            if (obj.DataState == DataState.PubliclyDeleted)
            {
                return false;
            }
            if (AccessCalculator.IsForbidden(obj.Source))
            {
                throw new ImportException(string.Format(LocalizationResources.AccessDeniedToObjectStringFormat, obj.Id));
            }

            return true;
        }
    }
}
