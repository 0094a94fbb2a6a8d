/*
 * Turns a unit changeset into a lazy sequence holding its created unit and then its updated unit,
 * leaving out any that is null; a null changeset gives an empty sequence.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin
{
    public static class DOrganisationUnitChangesetDataEx
    {
        public static IEnumerable<DOrganisationUnit> ToEnumerable(this DOrganisationUnitChangesetData changeset)
        {
            if (changeset == null)
                yield break;

            if (changeset.Created != null)
                yield return changeset.Created;

            if (changeset.Updated != null)
                yield return changeset.Updated;
        }
    }
}
