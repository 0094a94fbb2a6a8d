/*
 * Computes an org unit's access level on an object through IObjectSecurity. Departments and groups
 * are evaluated as positions; a position is evaluated per person on it, one awaited call after
 * another, and the results are combined with Intersect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public static class ObjectSecurityExtensions
    {
        /// <summary>
        /// The older callers' form (038 Tasks/): the access of an org unit, taken as itself, to the
        /// object, waited for.
        /// </summary>
        public static AccessLevel GetAccessByPosition(this IObjectSecurity objectSecurity, INObject obj, int position,
            IReadOnlyDictionary<int, INOrganisationUnit> organisationUnits)
        {
            // GetAwaiter().GetResult() blocks the calling thread until the task ends and rethrows
            // its exception unwrapped.
            return objectSecurity.CalcAccessAsync(obj, AccessSubject.ByPosition(position, organisationUnits)).GetAwaiter().GetResult();
        }

        public static async Task<AccessLevel> CalcAccessPersonAwareAsync(this IObjectSecurity objectSecurity, INObject obj,
            INOrganisationUnit orgUnit,
            IReadOnlyDictionary<int, INOrganisationUnit> organisationUnits,
            IReadOnlyDictionary<int, INPerson> people,
            AccessFlags flags = AccessFlags.None)
        {
            switch (orgUnit.Kind)
            {
                case OrgUnitKind.Department:
                case OrgUnitKind.Group:
                    return await objectSecurity.CalcAccessAsync(obj, AccessSubject.ByPosition(orgUnit.Id, organisationUnits), flags);
                case OrgUnitKind.Position:
                    // Every id the position lists must be a key of people, or the indexer throws
                    // KeyNotFoundException.
                    var onPosition = orgUnit.People().Select(id => people[id]).ToList();
                    // A position with nobody on it gets None instead of an empty combination.
                    if (!onPosition.Any()) return AccessLevel.None;

                    var result = new List<AccessLevel>();

                    foreach (var person in onPosition)
                    {
                        var access = await objectSecurity.CalcAccessAsync(obj, AccessSubject.ByPerson(person), flags);
                        result.Add(access);
                    }
                    return result.Intersect();
                default:
                    // Any other kind throws, with the kind's name as the message.
                    throw new NotSupportedException(orgUnit.Kind.ToString());
            }
        }
    }
}
