using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Renames the newer of two project items whose titles differ only by letter case, before the
    /// change is stored.
    /// </summary>
    internal class ConflictNameChangeHandler : ISpecificChangeHandler
    {
        public DObject Handle(DObject obj, DChange change, IServerStorage storage, DatabaseChangeInfo changeInfo,
            IEnumerable<DChange> changes, IObjectLoader objectLoader, DMetadata metadata)
        {
            if (IsProjectItem(obj, metadata))
            {
                // A rename that changes only letter case does not trigger the check, because the
                // comparison ignores case.
                if (change.Old == null || IsTitleChanged(change))
                {
                    var nameConflictResolver = new NameConflictResolver(objectLoader);
                    var newObject = nameConflictResolver.GetObjectUniqueConflictName(obj, changes);
                    // A different Id means the clashing sibling was the newer item, so the sibling
                    // is stored and reported as a separate changed object.
                    if (newObject.Id != obj.Id)
                    {
                        storage.UpdateObject(newObject);
                        changeInfo.AddChangedObjectId(newObject.Id);
                    }
                    else
                    {
                        // This is either the renamed clone of this object or the object itself,
                        // and it becomes the one that gets stored.
                        obj = newObject;
                    }
                }
            }
            return obj;
        }

        private static bool IsTitleChanged(DChange change)
        {
            var isTitleChanged = false;
            if (change.Old != null)
            {
                var oldName = change.Old.Attributes["Title"].StrValue;
                var newName = change.New.Attributes["Title"].StrValue;
                isTitleChanged = String.Compare(oldName, newName, StringComparison.InvariantCultureIgnoreCase) != 0;
            }
            return isTitleChanged;
        }

        /// <summary>
        /// Only project folders and files take part, and an unknown type id counts as neither.
        /// </summary>
        private static bool IsProjectItem(DObject obj, DMetadata metadata)
        {
            var type = metadata.Types.FirstOrDefault(t => t.Id == obj.TypeId);
            if (type == null)
                return false;
            return type.Name == "Project_folder" || type.Name == "File";
        }
    }
}
