/*
 * Extension methods that classify repository objects by type name or by attributes, and work out
 * what the current person may do with them. Access comes from the repository's object security
 * service. The code waits for that result synchronously and then trims it by the object's state.
 * The visibility and create checks build on this result. Further helpers filter relations, collect
 * the organisation units named in org-unit attributes, and merge an object's own attributes with
 * values inherited through its parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.ProjectionsRepository
{
    public static class IObjectExtensions
    {
        /// <summary>
        /// True only when the object has an initiator attribute and its type is a task type. A
        /// task-type object without that attribute does not count.
        /// </summary>
        public static bool IsNextTask(this IObject obj)
        {
            return obj.Attributes.ContainsKey("initiator") && obj.Type.IsTaskType();
        }

        public static bool IsReport(this IObject obj)
        {
            return obj.Type.Name == "Report_6088AF81-061E-456E-9225-CF65B7B25368";
        }

        public static bool IsWorkingDaysCalendarItem(this IObject obj)
        {
            return obj.Type.IsCalendarWorkSchedule() || obj.Type.IsCalendarException();
        }

        public static bool IsProjectFileOrFolder(this IObject obj)
        {
            return IsProjectFile(obj) || IsProjectFolder(obj);
        }

        public static bool IsProjectFile(this IObject obj)
        {
            return obj.Type.Name == "File";
        }

        public static bool IsProjectFolder(this IObject obj)
        {
            return obj.Type.Name == "Project_folder";
        }

        public static bool IsExternalFile(this IObject obj)
        {
            return obj.Type.Name == "externalFile_";
        }

        public static bool IsVisible(this IObject obj, IProjectionsRepository repository)
        {
            // The state checks run first. Objects in the recycle bin or permanently deleted are
            // rejected without asking the security service. Otherwise the computed access must
            // include View.
            return obj.StateInfo.State != ObjectState.InRecycleBin && obj.StateInfo.State != ObjectState.DeletedPermanently &&
                       obj.CalcAccess(repository).HasFlag(AccessLevel.View);
        }

        /// <summary>
        /// Uses the repository's current person. If there is none, the overload below returns None.
        /// </summary>
        public static AccessLevel CalcAccess(this IObject node, IProjectionsRepository repository)
        {
            var accessSubject = repository.CurrentPerson();
            return CalcAccess(node, repository, accessSubject);
        }

        public static AccessLevel CalcAccess(this IObject node, IProjectionsRepository repository,
            INPerson person)
        {
            // No person means no rights at all, decided before any security lookup.
            if (person == null)
                return AccessLevel.None;

            var access = repository.GetObjectSecurity().CalcAccessAsync(node.Source, AccessSubject.ByPerson(person)).GetAwaiter().GetResult();
            // An object in the recycle bin loses the Delete right; other bits are left as they
            // are.
            if(node.StateInfo.State == ObjectState.InRecycleBin)
                access &= ~AccessLevel.Delete;

            // A frozen object keeps only View, Freeze and Share from the computed rights and drops
            // all other bits. For example, View|Delete|Share becomes View|Share, and an object
            // with none of the three gets None.
            if (node.StateInfo.State == ObjectState.Frozen)
            {
                var accessOnLink = AccessLevel.None;
                if (access.HasFlag(AccessLevel.View))
                    accessOnLink = AccessLevel.View;

                if (access.HasFlag(AccessLevel.Freeze))
                    accessOnLink |= AccessLevel.Freeze;

                if (access.HasFlag(AccessLevel.Share))
                    accessOnLink |= AccessLevel.Share;
                
                return accessOnLink;
            }

            return access;
        }

        /// <summary>
        /// Returns false when there is no current person. Otherwise the security service decides
        /// whether a child of the given type id may be created under this object, and the call
        /// waits synchronously for the answer.
        /// </summary>
        public static bool DemandCreate(this IObject node, IProjectionsRepository repository, Int32 typeIdToCreate)
        {
            var accessSubject = repository.CurrentPerson();
            if (accessSubject == null)
                return false;

            return repository.GetObjectSecurity().DemandCreateAsync(node.Source, typeIdToCreate, AccessSubject.ByPerson(accessSubject)).GetAwaiter().GetResult();
        }

        // Extension function to get relations by type
        public static IEnumerable<DRelation> GetRelationsByType(this IObject obj, RelationType relationType)
        {
            return obj.Relations.Where(r => r.Type == relationType);
        }

        // Extension function to get the relation with a specific target and type
        public static DRelation GetRelation(this IObject obj, IObject relatedObj, RelationType relationType)
        {
            // Returns null when no relation of that type points at relatedObj.
            return obj.GetRelationsByType(relationType).FirstOrDefault(x => x.TargetId == relatedObj.Id);
        }
        /// <summary>
        /// Reads every attribute that the object's type declares as OrgUnit. It skips attributes
        /// missing from the object or holding no integer array, and resolves each id through the
        /// repository. The HashSet drops duplicates, so a unit named by two attributes appears
        /// once, and the result has no fixed order.
        /// </summary>
        public static IEnumerable<INOrganisationUnit> GetAllOrgUnits(this INObject source, IProjectionsRepository repository)
        {
            var userOrgUnitsAttributes = repository.GetType(source.TypeId).Attributes
                .Where(x => x.Type == MAttrType.OrgUnit).Select(x => x.Name);

            var orgUnitsValue = new HashSet<INOrganisationUnit>();
            foreach (var attrName in userOrgUnitsAttributes)
            {
                if (!source.Attributes.TryGetValue(attrName, out DValue value) || value.ArrayIntValue == null) continue;
                foreach (var orgUnit in value.ArrayIntValue.Select(x => repository.GetOrganisationUnit(x)))
                    orgUnitsValue.Add(orgUnit);
            }

            return orgUnitsValue;
        }

        public static IDictionary<string, DValue> GetAttributesWithInherited(this IObject obj)
        {
            return GetAttributesWithInherited(obj, v => v);
        }

        /// <summary>
        /// Own attribute values are copied first. Then each Inherited attribute of the type that
        /// resolves through the parent overwrites the entry of the same name. An inherited
        /// attribute that does not resolve leaves any own value as it is. getValue is applied to
        /// every copied own value and to every resolved inherited value.
        /// </summary>
        public static IDictionary<string, T> GetAttributesWithInherited<T>(this IObject obj, Func<DValue, T> getValue)
        {
            var attributes = obj.Attributes.ToDictionary(x => x.Key, x => getValue(x.Value));
            foreach (var inheritedAttribute in obj.Type.Attributes.Where(x => x.Type == MAttrType.Inherited))
            {
                if (inheritedAttribute.TryGetInheritedAttributeValue(obj.Parent, out var value, out _, out _, out _))
                    attributes[inheritedAttribute.Name] = getValue(value);
            }

            return attributes;
        }
    }
}
