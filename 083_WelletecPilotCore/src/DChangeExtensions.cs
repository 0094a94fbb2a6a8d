/*
 * Extension methods that classify a change by comparing its old and new object states, and list
 * the file ids a change adds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public static class DChangeExtensions
    {
        public static bool IsObjectPermanentlyDeleted(this INChange change)
        {
            // True only when both sides exist, the new state is DeletedPermanently and the object
            // is not the root.
            return change.New != null && change.Old != null && change.New.StateInfo.State == ObjectState.DeletedPermanently && change.New.Id != DObject.RootId;
        }

        public static bool IsMovingToRecycleBin(this INChange change)
        {
            // Needs a move into InRecycleBin, so an object already there on both sides gives
            // false.
            return change.Old != null && change.New != null && change.Old.StateInfo.State != ObjectState.InRecycleBin && change.New.StateInfo.State == ObjectState.InRecycleBin;
        }

        public static IEnumerable<Guid> GetNewFiles(this DChange change)
        {
            var oldFiles = GetFiles(change.Old);
            // Except treats ids as a set: old {A,B}, new {B,C} gives {C}; with no old object every
            // new file id is returned.
            return GetFiles(change.New).Except(oldFiles);
        }

        public static bool IsUnlocked(this INChange change)
        {
            var locked = change.Old?.StateInfo.State == ObjectState.LockAccepted;
            // True only when the old state was LockAccepted and the new state is not.
            return locked && change.New.StateInfo.State != ObjectState.LockAccepted;
        }

        private static IEnumerable<Guid> GetFiles(DObject obj)
        {
            if (obj == null)
                yield break;

            // Collects ids from every snapshot; a null object yields nothing.
            foreach (var files in obj.AllSnapshots())
            {
                foreach (var file in files.Files)
                {
                    yield return file.Id;
                }
            }
        }
    }
}
