/*
 * Translates legacy-style change requests for people and organisation units into changesets. Each
 * builder looks up the current record in the supplied dictionary and edits a clone, so the stored
 * record stays untouched. It copies over only the requested changes and pairs the original Dto, or
 * null for a new unit, with the edited copy. GetCreatedId reads the result of a creation changeset
 * and finds the new unit's id by the parent it was given.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Linq;

//Extension methods to support Pilot 6 org.structure 
namespace Welletec.Pilot.Server
{
    static class LegacyOrgUnitChangeExtensions
    {
        /// <summary>
        /// Builds a one-entry changeset that assigns people to a position. An unknown PositionId
        /// throws KeyNotFoundException from the dictionary indexer. Each people list changes only
        /// when its wrapper is non-null: a null wrapper keeps the current list, and a wrapper with
        /// null Ids empties it.
        /// </summary>
        public static DOrganisationUnitChangeset AsChangeset(this DPersonOnPositionData data, IReadOnlyDictionary<int, INOrganisationUnit> orgUnits)
        {
            var inOrgUnit = orgUnits[data.PositionId];
            // Edits go to a clone so the stored unit remains the before-state of the changeset.
            var orgUnit = inOrgUnit.Clone();
            if (data.Person.HasValue)
                orgUnit.Person = data.Person.Value;
            if (data.VicePeople != null)
            {
                orgUnit.VicePersons.Clear();
                if (data.VicePeople.Ids != null)
                    orgUnit.VicePersons.AddRange(data.VicePeople.Ids);
            }            
            if (data.PermanentVicePeople != null)
            {
                orgUnit.PermanentVicePersons.Clear();
                if (data.PermanentVicePeople.Ids != null)
                    orgUnit.PermanentVicePersons.AddRange(data.PermanentVicePeople.Ids);
            }
            if (data.GroupPeople != null)
            {
                orgUnit.GroupPersons.Clear();
                if (data.GroupPeople.Ids != null) 
                    orgUnit.GroupPersons.AddRange(data.GroupPeople.Ids);
            }
            // Checked after Person is applied, so removal wins: Person = 7 with IsRemoving set
            // still ends as -1.
            if (data.IsRemoving)
                orgUnit.Person = -1;

            // The unchanged Dto is the old state and the edited clone is the new one.
            var changeData = new DOrganisationUnitChangeData(inOrgUnit.Dto, orgUnit);
            return new DOrganisationUnitChangeset(new[] { changeData });
        }

        /// <summary>
        /// Either creates a child unit or updates an existing one; Created takes precedence when
        /// both are set.
        /// </summary>
        public static DOrganisationUnitChangeset AsChangeset(this DOrganisationUnitChangesetData data, IReadOnlyDictionary<int, INOrganisationUnit> orgUnits)
        {
            var changes = new List<DOrganisationUnitChangeData>();
            if (data.Created != null)
            {
                // Updated supplies the parent of a new unit, so a creation without it is rejected.
                if (data.Updated == null)
                    throw new PilotServerException("DOrganisationUnitChangesetData.Updated not specified");

                var orgUnit = data.Created;
                // The incoming Created object itself receives the parent id; it is not cloned.
                orgUnit.ParentId = data.Updated.Id;
                // A null old state marks this entry as a creation.
                changes.Add(new DOrganisationUnitChangeData(null, orgUnit));
            }
            else
            {
                // The indexer throws KeyNotFoundException when the unit id is unknown.
                var inOrgUnit = orgUnits[data.Updated.Id];
                var orgUnit = inOrgUnit.Clone();

                // Scalar fields are assigned only when they differ, which ends in the same state
                // as assigning them all.
                if (data.Updated.Title != orgUnit.Title)
                    orgUnit.Title = data.Updated.Title;
                if (data.Updated.Person != orgUnit.Person)
                    orgUnit.Person = data.Updated.Person;
                if (data.Updated.IsDeleted != orgUnit.IsDeleted)
                    orgUnit.IsDeleted = data.Updated.IsDeleted;
                if (data.Updated.IsBoss != orgUnit.IsBoss)
                    orgUnit.IsBoss = data.Updated.IsBoss;
                if (data.Updated.IsCanceled != orgUnit.IsCanceled)
                    orgUnit.IsCanceled = data.Updated.IsCanceled;
                // SequenceEqual is order-sensitive, so [1, 2] against a stored [2, 1] counts as a
                // change and the list is rewritten in the requested order.
                if (!data.Updated.VicePersons.SequenceEqual(orgUnit.VicePersons))
                {
                    orgUnit.VicePersons.Clear();
                    orgUnit.VicePersons.AddRange(data.Updated.VicePersons);
                }
                if (!data.Updated.PermanentVicePersons.SequenceEqual(orgUnit.PermanentVicePersons))
                {
                    orgUnit.PermanentVicePersons.Clear();
                    orgUnit.PermanentVicePersons.AddRange(data.Updated.PermanentVicePersons);
                }
                if (!data.Updated.GroupPersons.SequenceEqual(orgUnit.GroupPersons))
                {
                    orgUnit.GroupPersons.Clear();
                    orgUnit.GroupPersons.AddRange(data.Updated.GroupPersons);
                }

                changes.Add(new DOrganisationUnitChangeData(inOrgUnit.Dto, orgUnit));
            }

            return new DOrganisationUnitChangeset(changes.ToArray());
        }

        /// <summary>
        /// Builds a full-replacement person changeset in which every listed field is taken from the
        /// incoming DPerson; TimeZone is not among them and keeps its stored value.
        /// </summary>
        public static DPersonChangeset AsChangeset(this DPerson person, IReadOnlyDictionary<int, INPerson> people, string? password = null)
        {
            if (person == null)
                throw new PilotServerException("Your should specify the person");
            if (string.IsNullOrEmpty(person.Login))
                throw new PilotServerException("Login can not be null or empty");
            // TryGetValue lets an unknown id surface as PilotServerException rather than
            // KeyNotFoundException.
            if (!people.TryGetValue(person.Id, out var inPerson))
                throw new PilotServerException($"Person with ID = {person.Id} not found");

            var currentPerson = inPerson.Clone();

            if (person.Login != currentPerson.Login)
                currentPerson.Login = person.Login;
            if (person.DisplayName != currentPerson.DisplayName)
                currentPerson.DisplayName = person.DisplayName;
            if (person.FullNameOverride != currentPerson.FullNameOverride)
                currentPerson.FullNameOverride = person.FullNameOverride;
            if (person.Email != currentPerson.Email)
                currentPerson.Email = person.Email;
            if (person.Phone != currentPerson.Phone)
                currentPerson.Phone = person.Phone;
            if (person.IsDeleted != currentPerson.IsDeleted)
                currentPerson.IsDeleted = person.IsDeleted;
            if (person.IsInactive != currentPerson.IsInactive)
                currentPerson.IsInactive = person.IsInactive;
            if (person.IsAdmin != currentPerson.IsAdmin)
                currentPerson.IsAdmin = person.IsAdmin;
            if (person.AccountState != currentPerson.AccountState)
                currentPerson.AccountState = person.AccountState;
            if (person.AllowedIp != currentPerson.AllowedIp)
                currentPerson.AllowedIp = person.AllowedIp;
            if (person.Comment != currentPerson.Comment)
                currentPerson.Comment = person.Comment;
            if (person.ServiceInfo != currentPerson.ServiceInfo)
                currentPerson.ServiceInfo = person.ServiceInfo;
            if (person.Sid != currentPerson.Sid)
                currentPerson.Sid = person.Sid;
            if (person.UidDn != currentPerson.UidDn)
                currentPerson.UidDn = person.UidDn;

            // The password overload is chosen only when a password is given; an empty string still
            // counts as given.
            var changeData = password == null
                ? new DPersonChangeData(inPerson.Dto, currentPerson)
                : new DPersonChangeData(inPerson.Dto, currentPerson, password);

            return new DPersonChangeset(new[] { changeData });
        }

        /// <summary>
        /// Partial update: a null field, or IsInactive without a value, keeps the stored value, so
        /// this path cannot set a field to null.
        /// </summary>
        public static DPersonChangeset AsChangeset(this DPersonUpdateInfo info, int personId, IReadOnlyDictionary<int, INPerson> people)
        {
            if (!people.TryGetValue(personId, out var inPerson))
                throw new PilotServerException($"Person with ID = {personId} not found");

            var person = inPerson.Clone();

            if (info.Comment != null)
                person.Comment = info.Comment;
            if (info.Email != null)
                person.Email = info.Email;
            if (info.Phone != null)
                person.Phone = info.Phone;
            if (info.IsInactive.HasValue)
                person.IsInactive = info.IsInactive.Value;
            if (info.TimeZone != null)
                person.TimeZone = info.TimeZone;

            var changeData = new DPersonChangeData(inPerson.Dto, person);
            return new DPersonChangeset(new[] { changeData });
        }

        /// <summary>
        /// Finds the unit made by the creation branch by matching the ParentId it was given. First
        /// throws InvalidOperationException if no changed unit has that parent, and takes the first
        /// in result order if several do.
        /// </summary>
        public static int GetCreatedId(this DOrganisationUnitChangesetData data, DOrgStructureChangeResult changed)
        {
            return changed.ChangedOrgUnits.First(x => x.ParentId == data.Updated.Id).Id;
        }

        /// <summary>
        /// Replaces both vice lists unconditionally, even when the contents are identical;
        /// GroupPersons and the scalar fields keep their stored values.
        /// </summary>
        public static DOrganisationUnitChangeset AsChangeset(this DOrganisationUnitUpdateInfo info, INOrganisationUnit orgUnit)
        {
            var updatedOrgUnit = orgUnit.Clone();
            updatedOrgUnit.VicePersons.Clear();
            updatedOrgUnit.VicePersons.AddRange(info.VicePersons);
            updatedOrgUnit.PermanentVicePersons.Clear();
            updatedOrgUnit.PermanentVicePersons.AddRange(info.PermanentVicePersons);

            var changeData = new DOrganisationUnitChangeData(orgUnit.Dto, updatedOrgUnit);
            return new DOrganisationUnitChangeset(new[] { changeData });
        }

    }
}
