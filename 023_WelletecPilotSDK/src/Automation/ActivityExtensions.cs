/*
 * Chooses the data objects an automation activity acts on. Unless the activity targets relations,
 * the result is just the event's source object. Otherwise it is the objects at the far end of the
 * source's relations, taken either from the source as it is now or from the relations that the
 * event's change added or removed. Every object is loaded through GetObject, and related objects
 * must also pass the filters in RestoreObjectsFromRelations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.SDK.Automation
{
    public static class ActivityExtensions
    {
        public static IEnumerable<IDataObject> GetObjectsToExecute(IAutomationEventContext context,
           IAutomationBackend backend, IAutomationActivity sourceActivity)
        {
            // With AutomationActivity, a missing target parameter reads as null, so it records an
            // error and falls through to the single-object path.
            if (sourceActivity.Target == TargetType.Relations)
            {
                if (sourceActivity.RelationFilterByChangeKind.HasValue)
                    return GetRelatedObjectsByKind(context, backend, sourceActivity);

                return GetRelatedObjects(context, backend, sourceActivity);
            }

            return new List<IDataObject> { GetObject(context.Source.Id, backend) };
        }

        private static IDataObject GetObject(Guid id, IAutomationBackend backend)
        {
            var dataObject = backend.GetObject(id);
            // A null from the backend becomes an exception, so callers never see null. In the
            // relation loop, one missing target aborts the whole selection instead of being
            // skipped.
            if (dataObject == null)
                throw new AutomationException("Object not found -" + id);
            return dataObject;
        }

        private static IEnumerable<IDataObject> GetRelatedObjects(
            IAutomationEventContext context, IAutomationBackend backend, IAutomationActivity sourceActivity)
        {
            var source = GetObject(context.Source.Id, backend);
            // A null RelationType keeps every relation; otherwise only relations of exactly that
            // type are kept.
            IEnumerable<IRelation> relations = sourceActivity.RelationType == null
                ? source.Relations
                : source.Relations.Where(x => x.Type == sourceActivity.RelationType);

            return RestoreObjectsFromRelations(sourceActivity, backend, relations);
        }

        private static IEnumerable<IDataObject> GetRelatedObjectsByKind(
            IAutomationEventContext context, IAutomationBackend backend, IAutomationActivity sourceActivity)
        {
            // Takes the first change whose new or old snapshot has the source's Id. The
            // null-conditional access lets changes that have only one snapshot match.
            var mainChange = context.Changes.FirstOrDefault(
                x => x.New?.Id == context.Source.Id || x.Old?.Id == context.Source.Id);

            if (mainChange != null)
            {
                // For Added, the result is the relations in New but not in Old, or all of New when
                // Old is null. Except uses IRelation's equality and also drops duplicates.
                if (sourceActivity.RelationFilterByChangeKind == RelationFilterByChangeKind.Added
                    && mainChange.New != null)
                {
                    var newRelations = mainChange.Old == null
                        ? mainChange.New.Relations
                        : mainChange.New.Relations.Except(mainChange.Old.Relations);

                    return RestoreObjectsFromRelations(sourceActivity, backend, newRelations);
                }

                // Removed mirrors Added, with New and Old swapped.
                if (sourceActivity.RelationFilterByChangeKind == RelationFilterByChangeKind.Removed
                    && mainChange.Old != null)
                {
                    var oldRelations = mainChange.New == null
                        ? mainChange.Old.Relations
                        : mainChange.Old.Relations.Except(mainChange.New.Relations);

                    return RestoreObjectsFromRelations(sourceActivity, backend, oldRelations);
                }
            }

            // No matching change, a missing snapshot for the chosen kind, or any other filter
            // value gives an empty list, never null.
            return new List<IDataObject>();
        }

        private static IEnumerable<IDataObject> RestoreObjectsFromRelations(
            IAutomationActivity sourceActivity, IAutomationBackend backend, IEnumerable<IRelation> relations)
        {
            var result = new List<IDataObject>();
            // An empty list turns the type-name filter off. A missing parameter also yields an
            // empty list, plus an error entry, through GetCollectionOf.
            var targetTypes = sourceActivity.GetCollectionOf<string>(AutomationDefaults.TargetTypes);
            foreach (var relation in relations)
            {
                var relatedObj = GetObject(relation.TargetId, backend);
                if (relatedObj.IsForbidden())
                    continue;

                // GetTypes() is called once per relation, and a null entry for the object's type
                // id skips that object.
                var type = backend.GetTypes()[relatedObj.Type.Id];
                if (type == null)
                    continue;

                if (targetTypes.Count != 0 && !targetTypes.Contains(type.Name))
                    continue;

                result.Add(relatedObj);
            }

            return result;
        }

        /// <summary>
        /// All five conditions must hold: type id 0, not the root object, no Access2 entries, no
        /// attributes, and not permanently deleted.
        /// </summary>
        public static bool IsForbidden(this IDataObject obj)
        {
            return obj.Type.Id == 0 && obj.Id != SystemObjectIds.RootObjectId
                && !obj.Access2.Any() && !obj.Attributes.Any() && obj.ObjectStateInfo.State != ObjectState.DeletedPermanently;
        }
    }
}
