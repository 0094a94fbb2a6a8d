/*
 * Read-only queries over the immutable model interfaces: attribute uniqueness, a person's display
 * name and main position, the lock state of a state record, and recycle-bin and deletion checks.
 */
using System;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public static class ImmutableExtensions
    {
        public static bool IsUnique(this INAttribute attribute)
        {
            return attribute.UniquenessType != AttributeUniquenessType.NotUnique;
        }

        public static string ActualName(this INPerson person)
        {
            // A null or empty DisplayName falls back to Login.
            return string.IsNullOrEmpty(person.DisplayName) ? person.Login : person.DisplayName;
        }

        public static int MainPosition(this INPerson person)
        {
            // FirstOrDefault returns the default value when the person has no positions instead of
            // throwing.
            return person.Positions.FirstOrDefault();
        }

        /// <summary>
        /// Only the two lock states are mapped; every other state, recycle bin included, reads as
        /// None.
        /// </summary>
        public static LockState GetLockState(this INStateInfo stateInfo)
        {
            switch (stateInfo.State)
            {
                case ObjectState.LockRequested:
                    return LockState.Requested;
                case ObjectState.LockAccepted:
                    return LockState.Accepted;
                default:
                    return LockState.None;
            }
        }

        public static bool IsEmpty(this INFilesSnapshot snapshot)
        {
            // A snapshot whose Created is still DateTime.MinValue, the default for DateTime,
            // counts as empty.
            return snapshot.Created == DateTime.MinValue;
        }

        public static bool IsInRecycleBin(this INObject obj)
        {
            return obj.StateInfo.State == ObjectState.InRecycleBin;
        }

        /// <summary>
        /// True for the top object of a binned subtree: it is in the recycle bin and has been
        /// taken out of its parent (ParentId empty). Its binned descendants keep their parents.
        /// </summary>
        public static bool InRootRecycleBin(this INObject obj)
        {
            return obj.StateInfo.State == ObjectState.InRecycleBin && obj.ParentId == Guid.Empty;
        }

        /// <summary>
        /// Only permanent deletion counts; objects in the recycle bin are not deleted by this test.
        /// </summary>
        public static bool IsDeleted(this INObject obj)
        {
            return obj.StateInfo.State == ObjectState.DeletedPermanently;
        }

        /// <summary>
        /// True exactly when GetLockState returns None.
        /// </summary>
        public static bool IsLockStateNone(this INStateInfo stateInfo)
        {
            return (stateInfo.State != ObjectState.LockAccepted && stateInfo.State != ObjectState.LockRequested);
        }
    }
}
