/*
 * Produces an organisation unit with a change applied. It works on a clone of the current unit, or
 * on a new empty unit when there is none, and first checks that the change keeps the Id, the Kind
 * and the children unchanged.
 */
using System;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public partial class OrgUnitChangeApply
    {
        public static DOrganisationUnit ApplyTo(INOrganisationUnit current, DOrganisationUnitChangeData change)
        {
            var result = current?.Clone() ?? new DOrganisationUnit();
            ValidateChange(change);
            DoApplyTo(result, change);
            return result;
        }

        private static void ValidateChange(DOrganisationUnitChangeData change)
        {
            if (change == null)
                throw new ArgumentNullException(nameof(change));

            // A null Old marks a new unit: the Id and Kind checks are then skipped, and the new
            // unit must have no children. Otherwise the children must match Old in the same order.
            if (change.Old != null && !(change.Old.Id == change.New.Id))
                throw new ArgumentException($"[{nameof(INOrganisationUnit.Id)}] changing is not allowed");

            if (change.Old != null && change.Old.Kind != change.New.Kind)
                throw new ArgumentException($"[{nameof(INOrganisationUnit.Kind)}] changing is not allowed");

            var childrenChanged = change.Old != null
                ? !change.Old.Children.SequenceEqual(change.New.Children)
                : change.New.Children.Any();
            if (childrenChanged)
                throw new ArgumentException($"[{nameof(INOrganisationUnit.Children)}] changing is not allowed");
        }
    }
}
