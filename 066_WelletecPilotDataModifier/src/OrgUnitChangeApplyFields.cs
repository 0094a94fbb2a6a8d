using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public partial class OrgUnitChangeApply
    {
        /// <summary>
        /// A null Old means creation, so New is copied whole. Otherwise only the fields that differ
        /// between Old and New are written, so concurrent edits to other fields survive. Id, Kind
        /// and Children are checked by ValidateChange and never copied here.
        /// </summary>
        private static void DoApplyTo(DOrganisationUnit result, DOrganisationUnitChangeData change)
        {
            if (change.Old == null)
            {
                change.New.AssignTo(result);
                return;
            }

            if (change.Old.Title != change.New.Title)
                result.Title = change.New.Title;

            if (change.Old.IsDeleted != change.New.IsDeleted)
                result.IsDeleted = change.New.IsDeleted;

            if (change.Old.IsBoss != change.New.IsBoss)
                result.IsBoss = change.New.IsBoss;

            if (change.Old.Person != change.New.Person)
                result.Person = change.New.Person;

            if (change.Old.IsCanceled != change.New.IsCanceled)
                result.IsCanceled = change.New.IsCanceled;

            if (change.Old.ParentId != change.New.ParentId)
                result.ParentId = change.New.ParentId;

            ApplyList(change.Old.VicePersons, change.New.VicePersons, result.VicePersons);
            ApplyList(change.Old.PermanentVicePersons, change.New.PermanentVicePersons, result.PermanentVicePersons);
            ApplyList(change.Old.GroupPersons, change.New.GroupPersons, result.GroupPersons);
        }

        /// <summary>
        /// A list edited in the change replaces the whole list of the result, in New's order.
        /// </summary>
        private static void ApplyList(List<int> oldValues, List<int> newValues, List<int> result)
        {
            if (oldValues.SequenceEqual(newValues))
                return;

            result.Clear();
            result.AddRange(newValues);
        }
    }
}
