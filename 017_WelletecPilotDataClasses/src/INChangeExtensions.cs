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

        /// <summary>
        /// Files of the new actual snapshot that the old actual snapshot does not hold: newly
        /// uploaded files and earlier versions made actual again.
        /// </summary>
        public static IEnumerable<INFile> GetChangedFiles(this INChange change)
        {
            if (change.New?.ActualFileSnapshot == null)
                return Enumerable.Empty<INFile>();
            var oldIds = change.Old?.ActualFileSnapshot == null
                ? new HashSet<Guid>()
                : new HashSet<Guid>(change.Old.ActualFileSnapshot.Files.Select(f => f.Id));
            return change.New.ActualFileSnapshot.Files.Where(f => !oldIds.Contains(f.Id));
        }

        /// <summary>
        /// Ids of the file bodies the old object held in any snapshot and the new one holds in
        /// none (deleted snapshots); all of them when the object is deleted for good.
        /// </summary>
        public static IEnumerable<Guid> GetRemovedFiles(this INChange change)
        {
            if (change.Old == null)
                return Enumerable.Empty<Guid>();
            if (change.New == null || change.New.StateInfo.State == ObjectState.DeletedPermanently)
                return change.Old.GetFilesIds();
            return change.Old.GetFilesIds().Except(change.New.GetFilesIds());
        }
    }
}
