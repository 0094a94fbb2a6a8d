/*
 * Sorts org-structure tree nodes through one shared instance behind a private constructor. Two org
 * nodes are ordered by unit kind, then, for vice persons of the same unit, by their position in
 * the parent unit's vice list, then boss units before others, then by natural title order, and
 * finally by Id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
namespace Welletec.Pilot.MyAdmin
{
    internal class OrgStructureNodeViewModelComparer : IComparer<INodeViewModel>, IComparer
    {
        public static readonly OrgStructureNodeViewModelComparer Instance = new OrgStructureNodeViewModelComparer();

        private OrgStructureNodeViewModelComparer()
        {
        }

        public int Compare(object x, object y)
        {
            return Compare((OrgStructureNodeViewModel)x, (OrgStructureNodeViewModel)y);
        }

        public int Compare(INodeViewModel left, INodeViewModel right)
        {
            if (left is OrgStructureNodeViewModel x && right is OrgStructureNodeViewModel y)
            {
                var kindResult = CompareKind(x, y);
                if (kindResult != 0) return kindResult;
                var viceResult = CompareVicePersons(x, y);
                if (viceResult != null)
                    return viceResult.Value;
                // Boss comes before non-boss: x boss and y not gives -1, the reverse gives 1.
                if (x.OrganisationUnit.IsBoss != y.OrganisationUnit.IsBoss)
                    return !y.OrganisationUnit.IsBoss ? -1 : 1;
                var titleCompare = NaturalComparer.Compare(x.Title, y.Title);
                if (titleCompare != 0)
                    return titleCompare;
                // The Id difference breaks ties between equal titles, so the order stays
                // deterministic; Ids 7 and 4 give 3.
                return x.Id - y.Id;
            }
            // Any pair where either node is not an OrgStructureNodeViewModel yields 1, whatever
            // the argument order.
            return 1;
        }

        private int CompareKind(OrgStructureNodeViewModel x, OrgStructureNodeViewModel y)
        {
            return OrgUnitKindComparer.Compare(x.Kind, y.Kind);
        }

        private int? CompareVicePersons(OrgStructureNodeViewModel x, OrgStructureNodeViewModel y)
        {      
            // Null means no vice-specific order applies, so the caller falls through to the boss
            // and title checks.
            if (!(y is VicePersonOrgStructureNodeViewModel rightVice) || !(x is VicePersonOrgStructureNodeViewModel leftVice))
                return null;
            if (leftVice.OrganisationUnit.Id != rightVice.OrganisationUnit.Id)
                return null;
            var xPerson = leftVice.Person.Id;
            var yPerson = rightVice.Person.Id;
            var vicePersons = leftVice.Parent.OrganisationUnit.VicePersons;
            {
                var comparableObject = vicePersons.IndexOf(xPerson);
                var index2 = vicePersons.IndexOf(yPerson);
                return comparableObject.CompareTo(index2);
            }
        }
    }
}
