/*
 * Keeps the titles of project folders and files unique among their siblings when a change creates
 * one or renames it. HandleAsync filters by object type and by kind of change, then asks
 * NameConflictResolver, which shares this handler's loader and pending changes, for the object
 * that should carry a conflict title. If that object is a sibling, the sibling's stored version
 * and its renamed clone go to the callback; otherwise the resolved title is written onto the
 * incoming object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server
{
    internal class ConflictNameChangeHandler : ISpecificChangeHandler
    {
        private readonly IObjectLoader _objectLoader;
        private readonly IDictionary<Guid, INChange> _changes;
        private readonly Action<DObject, DObject> _addChangedObject;

        /// <summary>
        /// addChangedObject stores a renamed sibling (its stored and its renamed version) with the
        /// changeset.
        /// </summary>
        public ConflictNameChangeHandler(IObjectLoader objectLoader, IDictionary<Guid, INChange> changes, Action<DObject, DObject> addChangedObject)
        {
            _objectLoader = objectLoader;
            _changes = changes;
            _addChangedObject = addChangedObject;
        }

        public async Task HandleAsync(DObject obj, INChange change, IMetadataStorage metadataStorage, INChangesetData changesetData)
        {
            if (IsProjectItem(obj, metadataStorage.Metadata))
            {
                // A rename that changes only letter case, such as "report" to "Report", counts as
                // unchanged, so it is not checked for conflicts.
                if (change.Old == null || IsTitleChanged(change))
                {
                    var nameConflictResolver = new NameConflictResolver(_objectLoader);
                    var newObject = await nameConflictResolver.GetObjectUniqueConflictNameAsync(obj, _changes);
                    // A different id means the sibling was created later and is the one that gets
                    // renamed, so the incoming object keeps its title.
                    if (newObject.Id != obj.Id)
                    {
                        _addChangedObject((await _objectLoader.GetActualObjectAsync(newObject.Id, _changes)).Dto, newObject);
                    }
                    else
                    {
                        // This is either the renamed clone of this object or the object itself,
                        // and its title is the one that gets stored.
                        obj.Attributes["$Title"] = newObject.Attributes["$Title"];
                    }
                }
            }
        }

        private static bool IsTitleChanged(INChange change)
        {
            var isTitleChanged = false;
            // With no old version the result stays false; HandleAsync already handles creation
            // through its own null check.
            if (change.Old != null)
            {
                var oldName = change.Old.Attributes["$Title"].StrValue;
                var newName = change.New.Attributes["$Title"].StrValue;
                isTitleChanged = String.Compare(oldName, newName, StringComparison.InvariantCultureIgnoreCase) != 0;
            }
            return isTitleChanged;
        }

        private static bool IsProjectItem(DObject obj, INMetadata metadata)
        {
            var type = metadata.Types.FirstOrDefault(t => t.Id == obj.TypeId);
            // Objects whose type id is not in the metadata are left alone.
            if (type == null)
                return false;
            return type.Name == "Project_folder" || type.Name == "File";
        }
    }
}
