/*
 * Turns incoming request data about people and organisation units into changesets that pair the
 * current DTO with an updated clone. Each AsChangeset looks up the current entity in a
 * caller-supplied dictionary, clones it, copies over only the fields the request carries or that
 * differ, and wraps the result as a single change. For a unit creation, GetCreatedId later finds
 * the new unit's id in the change result through the parent id set during creation.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server;

internal static class LegacyOrgUnitChangeExtensions
{
    /// <summary>
    /// A null Person or a null people wrapper leaves that part of the clone untouched, while a
    /// non-null wrapper replaces the whole list; the lookup expects PositionId to be a key of
    /// orgUnits.
    /// </summary>
    public static DOrganisationUnitChangeset AsChangeset(this DPersonOnPositionData data, IReadOnlyDictionary<int, INOrganisationUnit> orgUnits)
    {
        var unit = orgUnits[data.PositionId];

        var updated = unit.Clone();
        if (data.Person.HasValue)
        {
            updated.Person = data.Person.Value;
        }

        // Example: VicePeople with Ids null empties the vice list, whereas VicePeople itself null
        // keeps the list as it was.
        if (data.VicePeople != null)
        {
            updated.VicePersons.Clear();
            if (data.VicePeople.Ids != null)
                updated.VicePersons.AddRange(data.VicePeople.Ids);
        }

        if (data.PermanentVicePeople != null)
        {
            updated.PermanentVicePersons.Clear();
            if(data.PermanentVicePeople.Ids != null)
                updated.PermanentVicePersons.AddRange(data.PermanentVicePeople.Ids);
        }

        if (data.GroupPeople != null)
        {
            updated.GroupPersons.Clear();
            if (data.GroupPeople.Ids != null)
                updated.GroupPersons.AddRange(data.GroupPeople.Ids);
        }

        // This runs after the Person copy, so removal wins: Person becomes -1 even if data.Person
        // was also given.
        if (data.IsRemoving)
        {
            updated.Person = -1;
        }


        // The untouched original DTO and the modified clone travel together, so the change carries
        // both the before and after state.
        var changeData = new DOrganisationUnitChangeData(unit.Dto, updated);
        return new DOrganisationUnitChangeset(new[] {changeData} );
    }

    /// <summary>
    /// Builds exactly one change, either a creation when Created is set or an update of the unit
    /// identified by Updated.Id.
    /// </summary>
    public static DOrganisationUnitChangeset AsChangeset(this DOrganisationUnitChangesetData data, IReadOnlyDictionary<int, INOrganisationUnit> orgUnits)
    {
        var changes = new List<DOrganisationUnitChangeData>();

        if (data.Created != null)
        {
            // Creation still needs Updated, because its Id becomes the new unit's parent.
            if (data.Updated == null)
                throw new PilotServerException("DOrganisationUnitChangesetData.Updated not specified");

            var created = data.Created;
            // This parent id is what GetCreatedId later matches on to find the created unit in the
            // result.
            created.ParentId = data.Updated.Id;

            // A null old value marks this change as a creation.
            changes.Add(new DOrganisationUnitChangeData(null, created));
        }
        else
        {
            // Without Created, Updated must be non-null and its Id must be a key of orgUnits.
            var unit = orgUnits[data.Updated.Id];
            var updated = unit.Clone();
            // Each scalar is assigned only when it differs, so fields that already match stay as
            // they are on the clone.
            if (data.Updated.Title != updated.Title) updated.Title = data.Updated.Title;
            if (data.Updated.Person != updated.Person) updated.Person = data.Updated.Person;
            if (data.Updated.IsDeleted != updated.IsDeleted) updated.IsDeleted = data.Updated.IsDeleted;
            if (data.Updated.IsBoss != updated.IsBoss) updated.IsBoss = data.Updated.IsBoss;
            if (data.Updated.IsCanceled != updated.IsCanceled) updated.IsCanceled = data.Updated.IsCanceled;
            // SequenceEqual is order-sensitive: the same people in a different order still replace
            // the list.
            if (!data.Updated.VicePersons.SequenceEqual(updated.VicePersons))
            {
                updated.VicePersons.Clear();
                updated.VicePersons.AddRange(data.Updated.VicePersons);
            }
            if (!data.Updated.PermanentVicePersons.SequenceEqual(updated.PermanentVicePersons))
            {
                updated.PermanentVicePersons.Clear();
                updated.PermanentVicePersons.AddRange(data.Updated.PermanentVicePersons);
            }
            if (!data.Updated.GroupPersons.SequenceEqual(updated.GroupPersons))
            {
                updated.GroupPersons.Clear();
                updated.GroupPersons.AddRange(data.Updated.GroupPersons);
            }

            changes.Add(new DOrganisationUnitChangeData(unit.Dto, updated));
        }

        return new DOrganisationUnitChangeset(changes.ToArray());
    }

    /// <summary>
    /// Overwrites every listed field from person, including null values, so a null Email clears the
    /// stored one; when password is null the change is built without a password, otherwise the
    /// password goes with it.
    /// </summary>
    public static DPersonChangeset AsChangeset(this DPerson person, IReadOnlyDictionary<int, INPerson> people, string password = null)
    {
        if (person == null)
            throw new PilotServerException("Your should specify the person");

        if (string.IsNullOrEmpty(person.Login))
            throw new PilotServerException("Login can not be null or empty");

        if (!people.TryGetValue(person.Id, out var currentPerson))
            throw new PilotServerException($"Person with ID = {person.Id} not found");

        var updated = currentPerson.Clone();

        if (person.Login != updated.Login) updated.Login = person.Login;
        if (person.DisplayName != updated.DisplayName) updated.DisplayName = person.DisplayName;
        if (person.FullNameOverride != updated.FullNameOverride) updated.FullNameOverride = person.FullNameOverride;
        if (person.Email != updated.Email) updated.Email = person.Email;
        if (person.Phone != updated.Phone) updated.Phone = person.Phone;
        if (person.IsDeleted != updated.IsDeleted) updated.IsDeleted = person.IsDeleted;
        if (person.IsInactive != updated.IsInactive) updated.IsInactive = person.IsInactive;
        if (person.IsAdmin != updated.IsAdmin) updated.IsAdmin = person.IsAdmin;
        if (person.AccountState != updated.AccountState) updated.AccountState = person.AccountState;
        if (person.AllowedIp != updated.AllowedIp) updated.AllowedIp = person.AllowedIp;
        if (person.Comment != updated.Comment) updated.Comment = person.Comment;
        if (person.ServiceInfo != updated.ServiceInfo) updated.ServiceInfo = person.ServiceInfo;
        if (person.Sid != updated.Sid) updated.Sid = person.Sid;
        if (person.UidDn != updated.UidDn) updated.UidDn = person.UidDn;

        var change = password == null
            ? new DPersonChangeData(currentPerson.Dto, updated)
            : new DPersonChangeData(currentPerson.Dto, updated, password);

        return new DPersonChangeset(new[] { change });
    }

    /// <summary>
    /// Partial update: only values present in info are applied, so null means keep rather than
    /// clear; IsInactive uses HasValue so an explicit false can still be set.
    /// </summary>
    public static DPersonChangeset AsChangeset(this DPersonUpdateInfo info, int personId, IReadOnlyDictionary<int, INPerson> people)
    {
        if (!people.TryGetValue(personId, out var currentPerson))
            throw new PilotServerException($"Person with ID = {personId} not found");

        var updated = currentPerson.Clone();

        if (info.Comment != null) updated.Comment = info.Comment;
        if (info.Email != null) updated.Email = info.Email;
        if (info.Phone != null) updated.Phone = info.Phone;
        if (info.IsInactive.HasValue) updated.IsInactive = info.IsInactive.Value;
        if (info.TimeZone != null) updated.TimeZone = info.TimeZone;

        var change = new DPersonChangeData(currentPerson.Dto, updated);
        return new DPersonChangeset(new[] { change });
    }

    /// <summary>
    /// Returns the first changed unit whose ParentId equals Updated.Id; First throws
    /// InvalidOperationException when none matches, and if several children of that parent changed,
    /// only the first is returned.
    /// </summary>
    public static int GetCreatedId(this DOrganisationUnitChangesetData data, DOrgStructureChangeResult changed)
    {
        return changed.ChangedOrgUnits.First(x => x.ParentId == data.Updated.Id).Id;
    }

    /// <summary>
    /// Both vice lists are replaced unconditionally from info, while GroupPersons and all other
    /// fields keep their current values.
    /// </summary>
    public static DOrganisationUnitChangeset AsChangeset(this DOrganisationUnitUpdateInfo info, INOrganisationUnit orgUnit)
    {
        var updated = orgUnit.Clone();
        updated.VicePersons.Clear();
        updated.VicePersons.AddRange(info.VicePersons);
        updated.PermanentVicePersons.Clear();
        updated.PermanentVicePersons.AddRange(info.PermanentVicePersons);

        var change = new DOrganisationUnitChangeData(orgUnit.Dto, updated);
        return new DOrganisationUnitChangeset(new[] { change });
    }
}
