/*
 * Static helpers that stage search-set and collision-journal changes on an object modifier. Search
 * sets are created or edited with a name, a search request and two optional string attributes.
 * Collision journals get their name, weak distance and flags, plus two groups of two-way relations
 * to search sets named bimRelationA and bimRelationB. Creation adds every given relation, while
 * editing compares the journal's current relations with the new id sets and removes or adds only
 * the difference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses.Extensions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer
{
    internal static class ModifierHelper
    {
        public static void CreateSearchSet(IObjectModifier modifier, Guid searchSetId, Guid parentId, IType searchSetType, string name, string searchRequest, string collisionSearchSetString, string searchSetReferenceString)
        {
            var searchSetDescriptionBuilder = modifier
                .CreateById(searchSetId, parentId, searchSetType)
                .SetAttribute(AttributeNames.Name, name)
                .SetAttribute(AttributeNames.SearchRequest, searchRequest);

            // On creation, a null or empty optional string is not written, so no attribute exists
            // for it.
            if (!string.IsNullOrEmpty(collisionSearchSetString))
            {
                searchSetDescriptionBuilder.SetAttribute("collisionSearchRequest", collisionSearchSetString);
            }

            if (!string.IsNullOrEmpty(searchSetReferenceString))
            {
                searchSetDescriptionBuilder.SetAttribute("searchSetReference", searchSetReferenceString);
            }
        }

        /// <summary>
        /// The search request is always rewritten, while the name is set only when it is not null,
        /// so an empty string still overwrites it.
        /// </summary>
        public static void UpdateSearchSet(IObjectModifier modifier, Guid id, string name, string searchRequest, string collisionSearchSetString, string searchSetReferenceString)
        {
            var searchSetDescriptionBuilder = modifier
                .EditById(id)
                .SetAttribute(AttributeNames.SearchRequest, searchRequest);

            if (name != null)
            {
                searchSetDescriptionBuilder.SetAttribute("name", name);
            }

            // Unlike creation, a null or empty value here removes any existing attribute, so
            // callers must pass the current value to keep it.
            if (!string.IsNullOrEmpty(collisionSearchSetString))
            {
                searchSetDescriptionBuilder.SetAttribute("collisionSearchRequest", collisionSearchSetString);
            }
            else
            {
                searchSetDescriptionBuilder.RemoveAttribute("collisionSearchRequest");
            }

            if (!string.IsNullOrEmpty(searchSetReferenceString))
            {
                searchSetDescriptionBuilder.SetAttribute("searchSetReference", searchSetReferenceString);
            }
            else
            {
                searchSetDescriptionBuilder.RemoveAttribute("searchSetReference");
            }
        }

        /// <summary>
        /// Rewrites all journal attributes, then syncs the A and B relation sets separately against
        /// the journal's current relations.
        /// </summary>
        public static void EditCollisionJournal(IObjectModifier modifier, IDataObject existingDataObj,
            string name,
            double weakDistance,
            bool startDetectionAuto,
            bool checkSpaces,
            bool checkVoids,
            bool includeDescendants,
            IReadOnlyCollection<Guid> left,
            IReadOnlyCollection<Guid> right)
        {
            var builder = modifier.Edit(existingDataObj);
            SetCollisionJournalAttributes(builder, name, weakDistance, startDetectionAuto, checkSpaces, checkVoids, includeDescendants);
            EditJournalRelations(modifier, left, "bimRelationA", existingDataObj);
            EditJournalRelations(modifier, right, "bimRelationB", existingDataObj);
        }

        public static void EditJournalRelations(
            IObjectModifier modifier,
            IReadOnlyCollection<Guid> newSearchSets,
            string relationType,
            IDataObject collisionJournal)
        {
            // Only relations with the given name are considered, and ToDictionary throws if two of
            // them point at the same target.
            var oldRelations = collisionJournal.Relations.Where(x => x.Name == relationType)
                .ToDictionary(x => x.TargetId);

            // Example: old targets {1,2} and new targets {2,3} give 3 to create and the relation
            // to 1 to remove, while 2 is untouched. Except also drops repeated ids, so a duplicate
            // adds one relation.
            var relationsToCreate = newSearchSets.Except(oldRelations.Keys);
            // Removal needs the relation objects themselves, so the ids are mapped back through
            // the dictionary.
            var relationsToRemove = oldRelations.Keys.Except(newSearchSets).Where(oldRelations.ContainsKey).Select(y => oldRelations[y]).ToList();

            foreach (var relation in relationsToRemove)
            {
                modifier.RemoveLink(collisionJournal, relation);
            }

            foreach (var newTarget in relationsToCreate)
            {
                modifier.AddTwoWayRelation(collisionJournal.Id, newTarget, ObjectRelationType.RelationBasic, relationType);
            }
        }

        public static void SetCollisionJournalAttributes(IObjectBuilder builder,
            string name,
            double weekDistance,
            bool startDetectionAuto,
            bool checkSpaces,
            bool checkVoids,
            bool includeDescendants)
        {
            builder.SetAttribute("name", name);
            builder.SetAttribute("detectionWeakDistance", weekDistance);
            // Booleans are stored as integers through ToInt, while the distance is stored as a
            // double.
            builder.SetAttribute("startAutomatically", startDetectionAuto.ToInt());
            builder.SetAttribute("checkSpaces", checkSpaces.ToInt());
            builder.SetAttribute("checkVoids", checkVoids.ToInt());
            builder.SetAttribute("includeDescendants", includeDescendants.ToInt());
        }

        public static IObjectBuilder CreateCollisionJournal(IObjectModifier modifier,
            IType collisionJournalType,
            Guid id,
            Guid parentId,
            string name,
            double weekDistance,
            bool startDetectionAuto, 
            bool checkSpaces,
            bool checkVoids,
            bool includeDescendants,
            IEnumerable<Guid> left,
            IEnumerable<Guid> right)
        {
            // The relations below use the same id passed to CreateById, so they attach to the
            // journal being created.
            var builder = modifier.CreateById(id, parentId, collisionJournalType);
            SetCollisionJournalAttributes(builder, name, weekDistance, startDetectionAuto, checkSpaces, checkVoids, includeDescendants);

            foreach (var item in left)
            {
                modifier.AddTwoWayRelation(id, item, ObjectRelationType.RelationBasic, "bimRelationA");
            }

            foreach (var item in right)
            {
                modifier.AddTwoWayRelation(id, item, ObjectRelationType.RelationBasic, "bimRelationB");
            }

            // The builder is returned so the caller can set further attributes on the new journal.
            return builder;
        }
    }
}
