using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.DataClasses
{
    public static class INChangeExtensions
    {
        /// <summary>
        /// Ids of the file bodies the change brings: those in any snapshot of the new object and in
        /// none of the old one. A change that only restores an earlier version gives none.
        /// </summary>
        public static IEnumerable<Guid> GetNewFileIds(this INChange change)
        {
            if (change.New == null)
                return Enumerable.Empty<Guid>();
            if (change.Old == null)
                return change.New.GetFilesIds();

            return change.New.GetFilesIds().Except(change.Old.GetFilesIds());
        }
    }
}
