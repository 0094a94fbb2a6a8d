/*
 * Builds the allow record for a top-secret object. The person's main position gets View, Create
 * and Edit plus whatever inheritable, permanent rights the person already has on the parent, with
 * no expiry and inheritance over the whole subtree.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public static class AccessUtils
    {
        public static async Task<AccessRecord> CalculateTopSecretAccessAsync(Guid objId, INObject parent, IObjectSecurity objectSecurity, INPerson person)
        {
            var inheritableAccess = await objectSecurity.CalcAccessAsync(parent, AccessSubject.ByPerson(person), AccessFlags.InheritableOnly | AccessFlags.PermanentOnly);
            var topSecretAccessLevel = AccessLevel.View | AccessLevel.Create | AccessLevel.Edit;

            topSecretAccessLevel = topSecretAccessLevel | inheritableAccess;

            // The main position serves both as the granted org unit and as the record owner.
            return new AccessRecord(person.MainPosition(), person.MainPosition(), objId,
                new DataClasses.Access
                {
                    AccessLevel = topSecretAccessLevel,
                    Type = DataClasses.AccessType.Allow,
                    ValidThrough = DateTime.MaxValue,
                    Inheritance = AccessInheritance.InheritWholeSubtree
                });
        }
    }
}
