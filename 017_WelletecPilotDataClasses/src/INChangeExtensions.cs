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
        /// True when the change moves the object into the permanently deleted state.
        /// </summary>
        public static bool IsObjectPermanentlyDeleting(this INChange change)
        {
            // A change of an object that is already permanently deleted is not a deletion.
            return change.New != null
                   && change.New.StateInfo.State == ObjectState.DeletedPermanently
                   && change.Old?.StateInfo.State != ObjectState.DeletedPermanently;
        }

        /// <summary>
        /// The files the change brings, once each: those in any snapshot of the new object whose
        /// body is in no snapshot of the old one.
        /// </summary>
        public static IEnumerable<INFile> GetChangedFiles(this INChange change)
        {
            if (change.New == null)
                return Enumerable.Empty<INFile>();

            var oldFileIds = change.Old == null ? new HashSet<Guid>() : new HashSet<Guid>(change.Old.GetFilesIds());
            var seen = new HashSet<Guid>();
            return change.New.AllSnapshots()
                .SelectMany(x => x.Files)
                .Where(x => !oldFileIds.Contains(x.Id) && seen.Add(x.Id))
                .ToList();
        }

        /// <summary>
        /// Ids of the file bodies the change drops: those in some snapshot of the old object and in
        /// none of the new one.
        /// </summary>
        public static IEnumerable<Guid> GetRemovedFiles(this INChange change)
        {
            if (change.Old == null)
                return Enumerable.Empty<Guid>();
            if (change.New == null)
                return change.Old.GetFilesIds();

            return change.Old.GetFilesIds().Except(change.New.GetFilesIds());
        }
    }
}
