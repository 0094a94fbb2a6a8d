/*
 * Builds the journal's change lists for persons and organisation units. Each field is turned into
 * text, and an entry is added only when the old and new texts differ. A null old object makes
 * every old value null, so a new record lists each non-empty field. Booleans and numbers use the
 * invariant culture, so entries read the same whatever the server locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Field-by-field differences between two versions of a person or an organisation unit, as
    /// the journal records them: the field name with the old and the new value as text. A missing
    /// old version counts as empty. Lists are written as their numbers joined with ", ".
    /// </summary>
    public static class ChangeDiffExtensions
    {
        public static List<PersonChangeData> GetPersonDiff(this INPerson @new, INPerson old)
        {
            var result = new List<PersonChangeData>();
            // Null and empty compare as equal, but the entry keeps the raw values, so null may
            // appear as an old or new value.
            void Add(string field, string oldValue, string newValue)
            {
                // Ordinal comparison, so a change of letter case alone is recorded.
                if (!string.Equals(oldValue ?? string.Empty, newValue ?? string.Empty, StringComparison.Ordinal))
                    result.Add(new PersonChangeData { FieldName = field, OldValue = oldValue, NewValue = newValue });
            }

            // With no old person, a Login of "user1" gives the entry Login: null to "user1".
            Add(nameof(INPerson.Login), old?.Login, @new.Login);
            Add(nameof(INPerson.DisplayName), old?.DisplayName, @new.DisplayName);
            Add(nameof(INPerson.FullNameOverride), old?.FullNameOverride, @new.FullNameOverride);
            Add(nameof(INPerson.Comment), old?.Comment, @new.Comment);
            Add(nameof(INPerson.ServiceInfo), old?.ServiceInfo, @new.ServiceInfo);
            Add(nameof(INPerson.Email), old?.Email, @new.Email);
            Add(nameof(INPerson.Phone), old?.Phone, @new.Phone);
            Add(nameof(INPerson.Sid), old?.Sid, @new.Sid);
            Add(nameof(INPerson.AllowedIp), old?.AllowedIp, @new.AllowedIp);
            Add(nameof(INPerson.TimeZone), old?.TimeZone, @new.TimeZone);
            // Booleans become "True" or "False", so with no old person a false flag still records
            // null to "False".
            Add(nameof(INPerson.IsAdmin), Text(old?.IsAdmin), Text(@new.IsAdmin));
            Add(nameof(INPerson.IsInactive), Text(old?.IsInactive), Text(@new.IsInactive));
            Add(nameof(INPerson.IsDeleted), Text(old?.IsDeleted), Text(@new.IsDeleted));
            // The null-conditional covers the whole chain, so a missing old person gives null
            // rather than a text.
            Add(nameof(INPerson.AccountState), old?.AccountState.ToString(), @new.AccountState.ToString());
            // Order counts: positions [1,2] and [2,1] give "1, 2" and "2, 1" and are recorded as a
            // change.
            Add(nameof(INPerson.Positions), Text(old?.Positions), Text(@new.Positions));
            Add(nameof(INPerson.Groups), Text(old?.Groups), Text(@new.Groups));
            return result;
        }

        public static List<AttributeChangeData> GetOrganisationUnitAttrDiff(this INOrganisationUnit @new, INOrganisationUnit old)
        {
            var result = new List<AttributeChangeData>();
            void Add(string name, string oldValue, string newValue)
            {
                if (!string.Equals(oldValue ?? string.Empty, newValue ?? string.Empty, StringComparison.Ordinal))
                    result.Add(new AttributeChangeData { Name = name, OldValue = oldValue, NewValue = newValue });
            }

            Add(nameof(INOrganisationUnit.Title), old?.Title, @new.Title);
            Add(nameof(INOrganisationUnit.Kind), old?.Kind.ToString(), @new.Kind.ToString());
            // Numbers are written in the invariant culture, so a parent change shows as two plain
            // integers.
            Add(nameof(INOrganisationUnit.ParentId), Text(old?.ParentId), Text(@new.ParentId));
            Add(nameof(INOrganisationUnit.Person), Text(old?.Person), Text(@new.Person));
            Add(nameof(INOrganisationUnit.IsBoss), Text(old?.IsBoss), Text(@new.IsBoss));
            Add(nameof(INOrganisationUnit.IsCanceled), Text(old?.IsCanceled), Text(@new.IsCanceled));
            Add(nameof(INOrganisationUnit.IsDeleted), Text(old?.IsDeleted), Text(@new.IsDeleted));
            Add(nameof(INOrganisationUnit.VicePersons), Text(old?.VicePersons), Text(@new.VicePersons));
            Add(nameof(INOrganisationUnit.PermanentVicePersons), Text(old?.PermanentVicePersons), Text(@new.PermanentVicePersons));
            Add(nameof(INOrganisationUnit.GroupPersons), Text(old?.GroupPersons), Text(@new.GroupPersons));
            return result;
        }

        private static string Text(bool? value) => value?.ToString(CultureInfo.InvariantCulture);

        private static string Text(int? value) => value?.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// A null list gives null and an empty list gives an empty string, and the comparison
        /// treats these two as the same.
        /// </summary>
        private static string Text(IEnumerable<int> values) =>
            values == null ? null : string.Join(", ", values.Select(v => v.ToString(CultureInfo.InvariantCulture)));
    }
}
