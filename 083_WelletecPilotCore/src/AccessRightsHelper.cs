/*
 * Grants an access level on a set of objects to an org unit, skipping objects that already have
 * it. The boss-aware entry point turns a non-position org unit into its bosses, recursively, and
 * calls ImproveAccessRightsAsync for each position it reaches. ImproveAccessRightsAsync adds the
 * record through the builder from modifier.EditObject and returns the edited objects.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Core.Notifications;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Core
{
    public class AccessRightsHelper
    {
        public static async Task ImproveAccessRightsWithBossesAsync(IModifierBase modifier, IModifierBackend backend, ICollection<Guid> ids,
            int position, AccessLevel accessLevel, bool inheritable = false)
        {
            var orgUnits = backend.GetOrganisationUnits();
            // A found unit that is not a position gets no record itself; its bosses get the grant
            // instead. An id that is not found falls through to the direct call, which then
            // throws.
            if (orgUnits.TryGetValue(position, out var orgUnit) && orgUnit.Kind != OrgUnitKind.Position)
            {
                var bosses = TaskHelper.GetBosses(orgUnit, orgUnits);
                foreach (var boss in bosses)
                    await ImproveAccessRightsWithBossesAsync(modifier, backend, ids, boss.Id, accessLevel, inheritable);
                return;
            }
            await ImproveAccessRightsAsync(modifier, backend, ids, position, accessLevel, inheritable);
        }

        public static async Task<List<INObject>> ImproveAccessRightsAsync(IModifierBase modifier, IModifierBackend backend,
            IEnumerable<Guid> ids, int orgUnitId, AccessLevel accessLevel, bool inheritable = false)
        {
            var objectSecurity = backend.GetObjectSecurity();
            var orgUnits = backend.GetOrganisationUnits();
            if (!orgUnits.TryGetValue(orgUnitId, out var orgUnit))
                throw new InvalidOperationException($"OrgUnit with id {orgUnitId} is not found");

            var people = backend.GetPeople();
            var changedObjects = new List<INObject>();

            foreach (var id in ids)
            {
                var obj = await backend.GetObjectAsync(id);
                // With inheritable set, only inheritable access is checked, matching the inheritable
                // record that would be added.
                var currentAccessLevel = await objectSecurity.CalcAccessPersonAwareAsync(obj,
                    orgUnit,
                    orgUnits,
                    people,
                    inheritable ? AccessFlags.InheritableOnly : AccessFlags.None);

                // HasFlag requires every bit of accessLevel to be present already. If accessLevel
                // combines two flags and the object has only one, a record is still added.
                if (currentAccessLevel.HasFlag(accessLevel))
                    continue;

                var builder = modifier.EditObject(obj);
                builder.AddAccessRecord(orgUnitId, accessLevel, DateTime.MaxValue,
                    inheritable ? AccessInheritance.InheritUntilSecret : AccessInheritance.None);
                // Holds only edited objects, in the order of ids.
                changedObjects.Add(obj);
            }

            return changedObjects;
        }
    }
}
