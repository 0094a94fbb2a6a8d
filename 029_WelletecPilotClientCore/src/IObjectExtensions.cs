/*
 * Extension helpers on repository objects: type checks by type name, visibility, access
 * computation, relation lookup and collection of organisation units. IsVisible relies on
 * CalcAccess. CalcAccess asks the repository's object security for a person's rights and then
 * narrows them by the object's state. The two-argument overload fetches the current person and
 * defers to the three-argument one.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.ClientCore
{
    public static class IObjectExtensions
    {
        /// <summary>
        /// Needs both an "initiator" attribute and a type that passes IsTaskType, whereas IsTask
        /// only compares the type name.
        /// </summary>
        public static bool IsNextTask(this IObject obj)
        {
            return obj.Attributes.ContainsKey("initiator") && obj.Type.IsTaskType();
        }

        public static bool IsTask(this IObject obj) 
        {
            return obj.Type.Name == "Task";
        }

        public static bool IsTaskMessage(this IObject obj) 
        {
            return obj.Type.Name == "Chat_message_type";
        }

        public static bool IsReport(this IObject obj) 
        {
            return obj.Type.Name == "Report_6088AF81-061E-456E-9225-CF65B7B25368";
        }

        public static bool IsProjectFile(this IObject obj) 
        {
            return obj.Type.Name == "File";
        }

        public static bool IsProjectFolder(this IObject obj) 
        {
            return obj.Type.Name == "Project_folder";
        }

        /// <summary>
        /// Objects in the recycle bin or deleted permanently are hidden regardless of rights; every
        /// other object needs the View flag.
        /// </summary>
        public static bool IsVisible(this IObject obj, IProjectionsRepository repository)
        {
            var state = obj.StateInfo;
            return state.State != ObjectState.InRecycleBin && state.State != ObjectState.DeletedPermanently &&
                   obj.CalcAccess(repository).HasFlag(AccessLevel.View);
        }

        public static AccessLevel CalcAccess(this IObject node, IProjectionsRepository repository)
        {
            var person = repository.CurrentPerson();
            return CalcAccess(node, repository, person);
        }

        /// <summary>
        /// With no person the result is None. A recycle-bin object loses only Edit. A frozen object
        /// keeps at most View and Freeze: View|Edit|Freeze becomes View|Freeze, and Edit alone
        /// becomes None.
        /// </summary>
        public static AccessLevel CalcAccess(this IObject node, IProjectionsRepository repository, INPerson person)
        {
            if (person == null)
                return AccessLevel.None;
            var access = repository.GetObjectSecurity().CalcAccess(node.Source, AccessSubject.ByPerson(person), AccessFlags.None);
            if (node.StateInfo.State == ObjectState.InRecycleBin)
                access &= ~AccessLevel.Edit;
            if (node.StateInfo.State == ObjectState.Frozen)
            {
                var a = AccessLevel.None;
                if (access.HasFlag(AccessLevel.View))
                    a = AccessLevel.View;
                if (access.HasFlag(AccessLevel.Freeze)) 
                    a |= AccessLevel.Freeze;
                return a;
            }
            return access;
        }

        public static IEnumerable<DRelation> GetRelationsByType(this IObject obj, RelationType relationType)
        {
            return obj.Relations.Where(r => r.Type == relationType);
        }

        /// <summary>
        /// Returns null when no relation of that type targets relatedObj's id; if several do, the
        /// first in Relations order wins.
        /// </summary>
        public static DRelation GetRelation(this IObject obj, IObject relatedObj, RelationType relationType)
        {
            return obj.GetRelationsByType(relationType).FirstOrDefault(x => x.TargetId == relatedObj.Id);
        }

        /// <summary>
        /// Reads every OrgUnit-typed attribute declared on the object's type. Attributes missing on
        /// the object or holding a null int array are skipped, and the HashSet drops units named by
        /// more than one attribute.
        /// </summary>
        public static IEnumerable<INOrganisationUnit> GetAllOrgUnits(this INObject source, IProjectionsRepository repository)
        {
            var attrNames = repository.GetType(source.TypeId).Attributes.Where(x => x.Type == MAttrType.OrgUnit)
                .Select(x => x.Name);
            var set = new HashSet<INOrganisationUnit>();
            foreach (var name in attrNames)
            {
                if (source.Attributes.TryGetValue(name, out var val) && val.ArrayIntValue != null)
                {
                    var ous = val.ArrayIntValue.Select(x => repository.GetOrganisationUnit(x));
                    foreach (var ou in ous)
                    {
                        set.Add(ou);
                    }
                }
            }

            return set;
        }
    }
}
