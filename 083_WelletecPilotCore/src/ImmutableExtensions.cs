using System;
using System.Collections.Generic;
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

        /// <summary>
        /// True when the person may edit the attribute of the object: the attribute names no
        /// org units it is editable for, or the person holds one of them (the fixed ones and those
        /// read from the object's org unit attributes, see AttributePermissionInfo).
        /// </summary>
        public static bool CanEdit(this INAttribute attribute, INPerson person, INObject obj)
        {
            var permissions = new AttributePermissionInfo(attribute);
            if (!permissions.OrgUnits.Any() && !permissions.OrgUnitAttributes.Any())
                return true;

            var allowed = new HashSet<int>(permissions.ExtractAllOrgUnits(obj));
            return person.AllOrgUnits.Any(allowed.Contains);
        }

        public static string ActualName(this INPerson person)
        {
            // Falls back to Login when DisplayName is null or empty.
            return string.IsNullOrEmpty(person.DisplayName) ? person.Login : person.DisplayName;
        }

        public static int MainPosition(this INPerson person)
        {
            // Gives 0 when the person has no positions.
            return person.Positions.FirstOrDefault();
        }

        /// <summary>
        /// Only the two lock states map; recycle bin, deletion and every other state give None.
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
            // Created equal to DateTime.MinValue marks a snapshot as empty.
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
        /// Only permanent deletion counts; an object in the recycle bin returns false.
        /// </summary>
        public static bool IsDeleted(this INObject obj)
        {
            return obj.StateInfo.State == ObjectState.DeletedPermanently;
        }

        /// <summary>
        /// Agrees with GetLockState returning None.
        /// </summary>
        public static bool IsLockStateNone(this INStateInfo stateInfo)
        {
            return (stateInfo.State != ObjectState.LockAccepted && stateInfo.State != ObjectState.LockRequested);
        }
    }
}
