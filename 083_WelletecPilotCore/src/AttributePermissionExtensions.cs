using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public static class AttributePermissionExtensions
    {
        /// <summary>
        /// An attribute with no EditableForPositionsSource can be edited by anyone. Otherwise the
        /// person must hold one of the org units it names: the fixed ids, or the ids stored in the
        /// object's org unit attributes it refers to (for example the initiator's position).
        /// </summary>
        public static bool CanEdit(this INAttribute attribute, INPerson person, INObject obj)
        {
            return attribute.CanEdit(person, obj?.Attributes);
        }

        /// <summary>
        /// The same over attribute values not yet saved in an object (a card being filled).
        /// </summary>
        public static bool CanEdit(this INAttribute attribute, INPerson person, IReadOnlyDictionary<string, DValue> attributes)
        {
            var source = attribute.EditableForPositionsSource;
            if (source == null || source.Length == 0)
                return true;
            if (person == null)
                return false;

            var permissionInfo = new AttributePermissionInfo(source);
            var allowedOrgUnits = permissionInfo.ExtractAllOrgUnits(attributes);
            return allowedOrgUnits.Intersect(person.AllOrgUnits).Any();
        }
    }
}
