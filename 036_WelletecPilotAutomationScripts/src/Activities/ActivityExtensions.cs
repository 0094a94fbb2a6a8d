using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    /// <summary>
    /// Provides extension methods for <see cref="IAutomationActivity"/> to determine objects to execute for automation scripts.
    /// </summary>
    public static class ActivityExtensions
    {
        /// <summary>
        /// Gets objects to execute synchronously using specified automation context and backend.
        /// </summary>
        /// <param name="context">The automation event context containing source object and changes.</param>
        /// <param name="backend">The modifier backend used to access objects and types.</param>
        /// <param name="sourceActivity">The automation activity defining target type and filters.</param>
        /// <returns>An enumerable of <see cref="INObject"/> instances to execute automation on.</returns>
        [System.Obsolete("Use the GetObjectsToExecuteAsync method instead")]
        public static IEnumerable<INObject> GetObjectsToExecute(this IAutomationEventContext context, IModifierBackend backend, IAutomationActivity sourceActivity)
        {
            // Blocks the calling thread until the async selection completes; both entry points
            // select the same objects.
            return GetObjectsToExecuteAsync(context, backend, sourceActivity).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Asynchronously determines which objects should be targeted by the automation activity.
        /// </summary>
        /// <param name="context">The automation event context containing source object and changes.</param>
        /// <param name="backend">The modifier backend used to access objects and types.</param>
        /// <param name="sourceActivity">The automation activity defining target type and filters.</param>
        /// <returns>A task representing the asynchronous operation, with an enumerable of <see cref="INObject"/> instances as result.</returns>
        public static async Task<IEnumerable<INObject>> GetObjectsToExecuteAsync(this IAutomationEventContext context, IModifierBackend backend, IAutomationActivity sourceActivity)
        {
            // Relations targets are picked from the source's relations; a set change-kind filter
            // compares old and new relation lists instead of taking all current relations.
            if (sourceActivity.Target == TargetType.Relations)
            {
                if (sourceActivity.RelationFilterByChangeKind != null)
                {
                    return await GetRelatedObjectsByKindAsync(context, backend, sourceActivity);
                }

                return await GetRelatedObjectsAsync(context, backend, sourceActivity);
            }

            // Self target yields exactly one object and throws when the source cannot be loaded,
            // so callers never see an empty list here.
            if (sourceActivity.Target == TargetType.Self)
            {
                var obj = await GetObjectAsync(context.Source.Id, backend);
                return new[] { obj };
            }

            // Any target other than Relations or Self falls through to the source's direct
            // children.
            return await GetChildrenObjectsAsync(context, backend, sourceActivity);
        }

        private static async Task<IEnumerable<INObject>> GetChildrenObjectsAsync(IAutomationEventContext context, IModifierBackend backend, IAutomationActivity activity)
        {
            var result = new List<INObject>();
            var obj = await GetObjectAsync(context.Source.Id, backend);
            var targetTypes = AutomationEntityHelpers.GetCollectionOf<string>(activity, AutomationParams.TargetTypes);
            // Type is checked before loading the child, so children of non-matching types are
            // never fetched.
            foreach (var objChild in obj.Children)
            {
                if (CheckType(objChild.TypeId, backend, targetTypes))
                {
                    var childObj = await backend.GetObjectAsync(objChild.ObjectId);
                    // Children the current access rules forbid are skipped silently rather than
                    // failing the whole run.
                    if (AccessCalculator.IsForbidden(childObj))
                    {
                        continue;
                    }

                    result.Add(childObj);
                }
            }
            return result;
        }

        private static async Task<INObject> GetObjectAsync(Guid id, IModifierBackend backend)
        {
            var obj = await backend.GetObjectAsync(id);
            // A missing object is an error, not a skip, so one deleted relation target aborts the
            // whole selection.
            return obj ?? throw new AutomationException("Object not found -" + id);
        }

        private static async Task<IEnumerable<INObject>> GetRelatedObjectsAsync(IAutomationEventContext context, IModifierBackend backend, IAutomationActivity sourceActivity)
        {
            var sourceObject = await GetObjectAsync(context.Source.Id, backend);

            // A null relation type means every relation of the source is processed.
            var relationsToProcess = sourceActivity.RelationType == null
                ? sourceObject.Relations
                : sourceObject.Relations.Where(x => x.Type == sourceActivity.RelationType);

            return await RestoreObjectsFromRelationsAsync(sourceActivity, backend, relationsToProcess);
        }

        private static async Task<IEnumerable<INObject>> GetRelatedObjectsByKindAsync(IAutomationEventContext context, IModifierBackend backend, IAutomationActivity sourceActivity)
        {
            // Picks the first change whose new or old state carries the source id, covering
            // creation (no Old) and deletion (no New).
            var currentChange = context.Changes.FirstOrDefault(x => x.New?.Id == context.Source.Id || x.Old?.Id == context.Source.Id);
            if (currentChange != null)
            {
                if (sourceActivity.RelationFilterByChangeKind == RelationFilterByChangeKind.Added && currentChange.New != null)
                {
                    // With no old state every current relation counts as added; otherwise only
                    // relations absent from the old list count.
                    var relationsToProcess = currentChange.Old == null
                        ? currentChange.New.Relations
                        : currentChange.New.Relations.Except(currentChange.Old.Relations);

                    return await RestoreObjectsFromRelationsAsync(sourceActivity, backend, relationsToProcess);
                }

                if (sourceActivity.RelationFilterByChangeKind == RelationFilterByChangeKind.Removed && currentChange.Old != null)
                {
                    // Mirrors the added case: with no new state every old relation counts as
                    // removed.
                    var relationsToProcess = currentChange.New == null
                        ? currentChange.Old.Relations
                        : currentChange.Old.Relations.Except(currentChange.New.Relations);

                    return await RestoreObjectsFromRelationsAsync(sourceActivity, backend, relationsToProcess);
                }
            }

            // No matching change, or a change kind that does not fit the filter, selects nothing.
            return Array.Empty<INObject>();
        }

        private static async Task<IEnumerable<INObject>> RestoreObjectsFromRelationsAsync(IAutomationActivity sourceActivity, IModifierBackend backend, IEnumerable<DRelation> relations)
        {
            var objectsToExecute = new List<INObject>();
            var relatedTypes = AutomationEntityHelpers.GetCollectionOf<string>(sourceActivity, AutomationParams.TargetTypes);
            foreach (var relation in relations.Where(x => sourceActivity.RelationType == null || x.Type == sourceActivity.RelationType))
            {
                // Relation targets are loaded before the type check because only the loaded object
                // carries its type id.
                var relatedObj = await GetObjectAsync(relation.TargetId, backend);
                if (AccessCalculator.IsForbidden(relatedObj))
                {
                    continue;
                }

                if (CheckType(relatedObj.TypeId, backend, relatedTypes))
                {
                    objectsToExecute.Add(relatedObj);
                }
            }

            return objectsToExecute;
        }

        private static bool CheckType(int typeId, IModifierBackend backend, List<string> targetTypes)
        {
            var types = backend.GetTypes();
            // An unknown type id yields a null type and the object is rejected.
            var objType = types[typeId];
            if (objType is null)
            {
                return false;
            }

            // An empty target type list matches every type.
            if (targetTypes.Count == 0 || targetTypes.Contains(objType.Name))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// List of unique positions and roles that sign the object
        /// </summary>
        /// <param name="sourceActivity">Automation activity for a modifier</param>
        /// <param name="sourceObject">Object that required signing</param>
        /// <returns>Unique positions/roles who need to sign the object</returns>
        public static List<PositionSigner> GetSigners(this AutomationActivity sourceActivity, INObject sourceObject)
        {
            List<PositionSigner> result = new List<PositionSigner>();

            List<string> orgAttributes = AutomationEntityHelpers.GetCollectionOf<string>(sourceActivity, AutomationParams.OrgUnitAttributeNames);
            foreach (string orgAttributeName in orgAttributes)
            {
                // Attributes that are absent or hold no int array are skipped without error.
                if (!sourceObject.Attributes.TryGetValue(orgAttributeName, out var orgUnits)) continue;
                if (orgUnits?.ArrayIntValue == null) { continue; }

                int[] orgs = orgUnits.ArrayIntValue;

                string signingRoleAttribute = AutomationEntityHelpers.GetValue<string>(sourceActivity, AutomationParams.SigningRoleAttributeName);

                foreach (var position in orgs)
                {
                    // Deduplicates by position id across all org attributes; the first occurrence
                    // wins, e.g. positions [3,5] then [5,7] give signers 3, 5, 7.
                    if (!result.Exists(p => p.PositionId == position))
                    {
                        string signerRole = string.Empty;
                        // Every signer shares the same role read from the role attribute; it stays
                        // empty when no role attribute is configured or the object lacks it.
                        if (!string.IsNullOrEmpty(signingRoleAttribute)) signerRole = (string)System.Collections.Generic.CollectionExtensions.GetValueOrDefault(sourceObject.Attributes, signingRoleAttribute, (DValue)signerRole);
                        result.Add(new PositionSigner(position, signerRole, sourceObject.Id, default));
                    }
                }
            }
            return result;
        }
    }
}
