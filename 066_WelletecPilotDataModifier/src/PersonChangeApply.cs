/*
 * Applies a person change to a copy of the current person, or to a new person when there is none.
 * Validation runs first and throws ArgumentNullException or ArgumentException for any change it
 * does not allow, including any change to positions, groups, org units or the BossOf list. Only
 * then are fields copied from the change into the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public class PersonChangeApply
    {
        public static DPerson ApplyTo(INPerson current, DPersonChangeData change)
        {
            var result = current?.Clone() ?? new DPerson();
            ValidateChange(change, current?.Id);
            DoApplyTo(result, change);
            return result;
        }

        private static void DoApplyTo(DPerson result, DPersonChangeData change)
        {
            // A null Old means creation: the whole New state is assigned to the result through
            // AssignTo.
            if (change.Old == null)
            {
                change.New.AssignTo(result);
                return;
            }
            // Fields are compared between Old and New, not against the result, so only fields the
            // change itself touches get written. For example, if only Email differs between Old
            // and New, a Phone that differs in current stays as it is.
            if (change.Old.IsAdmin != change.New.IsAdmin)
                result.IsAdmin = change.New.IsAdmin;

            if (change.Old.IsDeleted != change.New.IsDeleted)
                result.IsDeleted = change.New.IsDeleted;

            if (change.Old.IsInactive != change.New.IsInactive)
                result.IsInactive = change.New.IsInactive;

            if (change.Old.Comment != change.New.Comment)
                result.Comment = change.New.Comment;

            if (change.Old.ServiceInfo != change.New.ServiceInfo)
                result.ServiceInfo = change.New.ServiceInfo;

            if (change.Old.DisplayName != change.New.DisplayName)
                result.DisplayName = change.New.DisplayName;

            if (change.Old.FullNameOverride != change.New.FullNameOverride)
                result.FullNameOverride = change.New.FullNameOverride;

            if (change.Old.AccountState != change.New.AccountState)
                result.AccountState = change.New.AccountState;

            if (change.Old.AllowedIp != change.New.AllowedIp)
                result.AllowedIp = change.New.AllowedIp;

            if (change.Old.Email != change.New.Email)
                result.Email = change.New.Email;

            if (change.Old.Login != change.New.Login)
                result.Login = change.New.Login;

            if (change.Old.Phone != change.New.Phone)
                result.Phone = change.New.Phone;

            if (change.Old.Sid != change.New.Sid)
                result.Sid = change.New.Sid;

            if (change.Old.IdpId != change.New.IdpId)
                result.IdpId = change.New.IdpId;

            if (change.Old.UidDn != change.New.UidDn)
                result.UidDn = change.New.UidDn;

            if (change.Old.TimeZone != change.New.TimeZone)
                result.TimeZone = change.New.TimeZone;
        }

        private static void ValidateChange(DPersonChangeData change, int? currentPersonId)
        {
            if (change == null)
                throw new ArgumentNullException(nameof(change));

            // For an edit, New must keep Old's Id and must also match the current person's Id.
            // With no current person that id is null, which differs from any set New.Id, so the
            // edit is rejected.
            if (change.Old != null && !(change.Old.Id == change.New.Id))
                throw new ArgumentException($"[{nameof(INPerson.Id)}] changing is not allowed");

            if (change.Old != null && change.New.Id != currentPersonId)
                throw new ArgumentException($"[{nameof(INPerson.Id)}] changing is not allowed");

            // A password change must carry an encrypted password; DoApplyTo does not copy the
            // password into the result.
            if (change.IsPasswordChanged && change.NewPasswordEncrypted == null)
                throw new ArgumentException($"Null password is not allowed");

            if (IsChanged(change, x => x.Positions))
                throw new ArgumentException($"{nameof(INPerson.Positions)} change is not allowed");

            if (IsChanged(change, x => x.Groups))
                throw new ArgumentException($"{nameof(INPerson.Groups)} change is not allowed");

            if (IsChanged(change, x => x.AllOrgUnits))
                throw new ArgumentException($"{nameof(INPerson.AllOrgUnits)} change is not allowed");

            if (IsChanged(change, x => x.BossOf))
                throw new ArgumentException($"{nameof(INPerson.BossOf)} change is not allowed");

            // Creation requires a non-empty login and rejects a person that would be created
            // already deleted.
            if (change.Old == null && string.IsNullOrEmpty(change.New.Login))
                throw new ArgumentException($"Login can not be null or empty");

            if (change.Old == null && change.New.IsDeleted)
                throw new ArgumentException($"Can not create deleted person");
        }

        /// <summary>
        /// Compares the id lists in order with SequenceEqual and treats a missing Old as an empty
        /// list. On creation any non-empty list therefore counts as a change and is rejected, and
        /// so does a list that only changes order.
        /// </summary>
        private static bool IsChanged(DPersonChangeData change, Func<INPerson, IEnumerable<int>> getValue)
        {
            var oldValues = change.Old == null ? Array.Empty<int>() : getValue(change.Old);
            var newValues = getValue(change.New);
            return !oldValues.SequenceEqual(newValues);
        }
    }
}
