/*
 * Holds attribute edit permissions, a state lookup over metadata, and two data migration scripts.
 * Permissions come from strings where an '&' prefix names an attribute whose int-array value lists
 * org unit ids, and any other entry is a numeric org unit id. The state lookup calls its metadata
 * delegate on every lookup. The migrations rebuild an object's file history as shifted snapshots,
 * and turn old relation id lists into relation records whose id is shared by both ends.
 */
namespace Welletec.Pilot.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Welletec.Pilot.DataClasses;

    interface ITransitionManager
    {
        /// <summary>
        /// Returns the transitions open to the person for the given attribute, using the object's
        /// current attribute values.
        /// </summary>
        IEnumerable<INTransition> GetAvailableTransitions(INAttribute attribute, IReadOnlyDictionary<string, DValue> attributes, INPerson person);
    }

    public class AttributePermissionInfo
    {
        public const char ATTRIBUTE_NAME_MARKER = '&';

        public AttributePermissionInfo()
        {
            OrgUnits = new List<int>();
            OrgUnitAttributes = new List<string>();
        }

        public AttributePermissionInfo(INAttribute attribute)
            : this(attribute.EditableForPositionsSource)
        {
        }

        /// <summary>
        /// Sorts each entry by its first character. For example, ["&amp;Dept", "12", "x", ""] gives
        /// OrgUnitAttributes ["Dept"] and OrgUnits [12], and drops the last two entries because
        /// they fail both tests.
        /// </summary>
        public AttributePermissionInfo(IEnumerable<string> editableForPositionsSource)
            : this()
        {
            if (editableForPositionsSource == null)
            {
                // A null source leaves both lists empty.
                return;
            }

            foreach (string position in editableForPositionsSource)
            {
                int id;
                if (position.Length > 0 && position[0] == ATTRIBUTE_NAME_MARKER)
                {
                    OrgUnitAttributes.Add(position.Substring(1));
                }
                else if (int.TryParse(position, out id))
                {
                    OrgUnits.Add(id);
                }
            }
        }

        public List<int> OrgUnits { get; }
        public List<string> OrgUnitAttributes { get; }

        /// <summary>
        /// Reverses the parsing constructor, putting attribute names first. Union drops duplicate
        /// strings, so the output can be shorter than the source it came from, and its order can
        /// differ.
        /// </summary>
        public string[] PackToStringArray()
        {
            return OrgUnitAttributes.Select(x => string.Format("{0}{1}", ATTRIBUTE_NAME_MARKER, x))
                                    .Union(OrgUnits.Select(x => x.ToString()))
                                    .ToArray();
        }

        public IEnumerable<int> ExtractAllOrgUnits(INObject obj)
        {
            return ExtractAllOrgUnits(obj.Attributes);
        }

        /// <summary>
        /// A lazy iterator: the fixed ids come first, then the ints stored under each named
        /// attribute. Duplicate ids are not removed.
        /// </summary>
        public IEnumerable<int> ExtractAllOrgUnits(IReadOnlyDictionary<string, DValue> attributes)
        {
            foreach (var orgUnitId in OrgUnits) yield return orgUnitId;
            if (OrgUnitAttributes == null)
            {
                yield break;
            }

            if (attributes == null)
            {
                // Without attribute values, only the fixed ids are produced.
                yield break;
            }

            foreach (var atttributeKey in OrgUnitAttributes)
            {
                DValue value;
                // An attribute that is missing, or whose ArrayIntValue is null, adds no ids.
                if (attributes.TryGetValue(atttributeKey, out value))
                {
                    if (value.ArrayIntValue != null)
                    {
                        foreach (var item in value.ArrayIntValue)
                        {
                            yield return item;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fetches the metadata through the delegate on each call, so lookups see whatever the delegate
    /// currently returns. A lookup returns null when nothing matches.
    /// </summary>
    public class MetadataStateDataLoader : IStateDataLoader
    {
        private readonly Func<INMetadata> _getMetadata;

        public MetadataStateDataLoader(Func<INMetadata> getGetMetadata)
        {
            _getMetadata = getGetMetadata;
        }

        public INUserStateMachine GetStateMachine(Guid id)
        {
            return _getMetadata().StateMachines.FirstOrDefault(x => x.Id == id);
        }

        public INUserState GetUserState(Guid id)
        {
            return _getMetadata().UserStates.FirstOrDefault(x => x.Id == id);
        }

        public INUserState GetUserState(string stateName)
        {
            // If several states share a name, the first one wins.
            return _getMetadata().UserStates.FirstOrDefault(x => x.Name == stateName);
        }
    }
}

namespace Welletec.Pilot.Core.UpdateScripts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Welletec.Pilot.DataClasses;

    public static class S20160310
    {
        public static void UpdateObject(DObject selectedObject)
        {
            var newShapshots = new List<DFilesSnapshot>();

            // The object's loose files become the contents of the current snapshot.
            selectedObject.ActualFileSnapshot.Files.AddRange(selectedObject.Files);

            // With no history, the current snapshot takes the object's creation data, and only
            // when there are files.
            if (selectedObject.PreviousFileSnapshots.Count == 0)
            {
                if (selectedObject.Files.Any())
                {
                    selectedObject.ActualFileSnapshot.Created = selectedObject.Created;
                    selectedObject.ActualFileSnapshot.CreatorId = selectedObject.CreatorId;
                }
            }
            else
            {
                // The newest previous snapshot gives its creation data and reason to the current
                // snapshot, because each snapshot's data moves up one place.
                var last = selectedObject.PreviousFileSnapshots.Last();
                selectedObject.ActualFileSnapshot.Created = last.Created;
                selectedObject.ActualFileSnapshot.CreatorId = last.CreatorId;
                selectedObject.ActualFileSnapshot.Reason = last.Reason;
                var newSnapshot = new DFilesSnapshot
                {
                    Created = selectedObject.Created,
                    CreatorId = selectedObject.CreatorId
                };
                // The entry with the earliest Created supplies the files of the first new
                // snapshot, which is dated with the object's own creation data.
                newSnapshot.Files.AddRange(selectedObject.PreviousFileSnapshots.OrderBy(x => x.Created).First().Files);

                newShapshots.Add(newSnapshot);
                // Walks from the last snapshot down to index 1. Each new snapshot keeps snapshot
                // i's files but takes the data of snapshot i-1. For previous [P0, P1, P2], the
                // result is [oldest's files with the object's data, P2 files with P1 data, P1
                // files with P0 data].
                for (int i = selectedObject.PreviousFileSnapshots.Count - 1; i > 0; i--)
                {
                    var shapshot = new DFilesSnapshot();
                    shapshot.Files.AddRange(selectedObject.PreviousFileSnapshots[i].Files);
                    shapshot.Created = selectedObject.PreviousFileSnapshots[i - 1].Created;
                    shapshot.CreatorId = selectedObject.PreviousFileSnapshots[i - 1].CreatorId;
                    shapshot.Reason = selectedObject.PreviousFileSnapshots[i - 1].Reason;
                    newShapshots.Add(shapshot);
                }
            }

            // The loose files are cleared only after they were copied into the current snapshot.
            selectedObject.Files.Clear();
            selectedObject.PreviousFileSnapshots.Clear();
            selectedObject.PreviousFileSnapshots.AddRange(newShapshots);
        }
    }

    public class S20170615
    {
        /// <summary>
        /// Pages through all objects 10000 at a time and stops at the first empty page. A related
        /// object can be passed to update more than once.
        /// </summary>
        public static void Update(Action<DObject> update, IObjectsAllSelectorLimit selectorLimit, Func<Guid, DObject> selectObjectFunc)
        {
            int offset = 0;
            const int limit = 10000;
            var selectedObjects = selectorLimit.SelectAsync(limit, offset, CancellationToken.None).GetAwaiter().GetResult().ToArray();
            while (selectedObjects.Any())
            {
                foreach (var selectedObject in selectedObjects)
                {
                    // Each call gets its own copy of the page. The objects in it are shared, so
                    // changes to related objects on this page are kept when they are reached
                    // later.
                    UpdateRelationsCollection(selectedObject, RelationType.SliceExecutors, selectObjectFunc, update, selectedObjects.ToList());
                    UpdateRelationsCollection(selectedObject, RelationType.Layer, selectObjectFunc, update, selectedObjects.ToList());
                    UpdateRelationsCollection(selectedObject, RelationType.LinkedTo, selectObjectFunc, update, selectedObjects.ToList());
                    UpdateRelationsCollection(selectedObject, RelationType.Section, selectObjectFunc, update, selectedObjects.ToList());

                    update(selectedObject);
                }

                offset += limit;
                selectedObjects = selectorLimit.SelectAsync(limit, offset, CancellationToken.None).GetAwaiter().GetResult().ToArray();
            }
        }

        private static void UpdateRelationsCollection(DObject obj, RelationType relationType, Func<Guid, DObject> selectObjectFunc, Action<DObject> update, List<DObject> selectedObjects)
        {
            foreach (var id in obj.OldRelations[relationType])
            {
                // The same new id is used for the record on both ends of the link.
                var newGuid = Guid.NewGuid();
                var relation = new DRelation { Id = newGuid, TargetId = id, Type = relationType };
                obj.Relations.Add(relation);

                // A target that cannot be found only gets the one-sided record.
                var relatedObject = GetActualObject(id, selectedObjects, selectObjectFunc);
                if (relatedObject != null)
                {
                    UpdateRelatedObject(relationType, relatedObject, obj.Id, newGuid);
                    update(relatedObject);
                }
            }

            // Cleared after the loop, because the list cannot change while it is enumerated.
            obj.OldRelations[relationType].Clear();
        }

        private static void UpdateRelatedObject(RelationType relationType, DObject obj, Guid relatedObjectId, Guid relationId)
        {
            // Looks for the back-reference to the source object. If it is not there, the target
            // gets no reverse record.
            var id = obj.OldRelations[relationType].FirstOrDefault(x => x == relatedObjectId);
            if (id == default(Guid))
            {
                return;
            }

            var relation = new DRelation { Id = relationId, TargetId = id, Type = relationType };
            obj.Relations.Add(relation);
            // Removing the back-reference stops a second pair of records from being made when the
            // target is processed itself.
            obj.OldRelations[relationType].Remove(id);
        }

        private static DObject GetActualObject(Guid id, IEnumerable<DObject> loadedObjects, Func<Guid, DObject> selectObjectFunc)
        {
            // Objects on the current page are checked first, so their changes are not lost;
            // otherwise the object is loaded through the delegate.
            return loadedObjects.FirstOrDefault(x => x.Id == id) ?? selectObjectFunc(id);
        }
    }
}
