/*
 * Orders org units for display: first by kind through OrgUnitKindComparer, then bosses first, then
 * by title in natural order, then by ascending Id. The static method holds the logic, and both
 * interface implementations forward to it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook
{
    public class OrgUnitComparer : IComparer<INOrganisationUnit>, IComparer
    {
        public static int Compare(INOrganisationUnit x, INOrganisationUnit y)
        {
            int compareKind = OrgUnitKindComparer.Compare(x.Kind, y.Kind);
            if (compareKind != 0)
            {
                return compareKind;
            }
            if (x.IsBoss != y.IsBoss)
            {
                // When exactly one of the two is a boss, that unit sorts first.
                return y.IsBoss ? 1 : -1;
            }
            var compareTitles = NaturalComparer.Compare(x.Title, y.Title);
            if (compareTitles != 0)
            {
                return compareTitles;
            }
            // Last tie-break, which returns 0 only when the Ids are equal.
            return x.Id - y.Id;
        }

        public int Compare(object x, object y)
        {
            // The non-generic path casts both arguments, so anything that is not an
            // INOrganisationUnit throws InvalidCastException.
            return Compare((INOrganisationUnit)x, (INOrganisationUnit)y);
        }

        int IComparer<INOrganisationUnit>.Compare(INOrganisationUnit x, INOrganisationUnit y)
        {
            return Compare(x, y);
        }
    }
}
