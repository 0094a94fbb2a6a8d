/*
 * Builds the journal's change lists for a person or an organisation unit. It turns each field of
 * the new and old versions into text: enums through ToString, flags and numbers as invariant text,
 * and id lists joined with commas. AddPersonChange or AddAttributeChange then compares the two
 * texts and appends an entry only when they differ. Entries always come out in the fixed order of
 * the calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.ActionsLogger
{
    /// <summary>
    /// Field-by-field differences between two versions of a person or an organisation unit, as the
    /// journal stores them. A null old version counts as all fields empty. Values are written as
    /// invariant text; id lists are joined with commas.
    /// </summary>
    internal static class ChangeDiffExtensions
    {
        public static List<PersonChangeData> GetPersonDiff(this INPerson @new, INPerson old)
        {
            var result = new List<PersonChangeData>();
            AddPersonChange(result, nameof(INPerson.Login), old?.Login, @new.Login);
            AddPersonChange(result, nameof(INPerson.DisplayName), old?.DisplayName, @new.DisplayName);
            AddPersonChange(result, nameof(INPerson.FullNameOverride), old?.FullNameOverride, @new.FullNameOverride);
            AddPersonChange(result, nameof(INPerson.Email), old?.Email, @new.Email);
            AddPersonChange(result, nameof(INPerson.Phone), old?.Phone, @new.Phone);
            AddPersonChange(result, nameof(INPerson.Comment), old?.Comment, @new.Comment);
            AddPersonChange(result, nameof(INPerson.ServiceInfo), old?.ServiceInfo, @new.ServiceInfo);
            AddPersonChange(result, nameof(INPerson.AllowedIp), old?.AllowedIp, @new.AllowedIp);
            AddPersonChange(result, nameof(INPerson.TimeZone), old?.TimeZone, @new.TimeZone);
            AddPersonChange(result, nameof(INPerson.IdpId), old?.IdpId, @new.IdpId);
            AddPersonChange(result, nameof(INPerson.IsInactive), ToText(old?.IsInactive), ToText(@new.IsInactive));
            AddPersonChange(result, nameof(INPerson.IsDeleted), ToText(old?.IsDeleted), ToText(@new.IsDeleted));
            AddPersonChange(result, nameof(INPerson.IsAdmin), ToText(old?.IsAdmin), ToText(@new.IsAdmin));
            AddPersonChange(result, nameof(INPerson.AccountState), old?.AccountState.ToString(), @new.AccountState.ToString());
            // Lists are compared as joined text, so the same ids in another order, such as "1,2"
            // against "2,1", count as a change.
            AddPersonChange(result, nameof(INPerson.Positions), ToText(old?.Positions), ToText(@new.Positions));
            AddPersonChange(result, nameof(INPerson.Groups), ToText(old?.Groups), ToText(@new.Groups));
            return result;
        }

        public static List<AttributeChangeData> GetOrganisationUnitAttrDiff(this INOrganisationUnit @new, INOrganisationUnit old)
        {
            var result = new List<AttributeChangeData>();
            AddAttributeChange(result, nameof(INOrganisationUnit.Title), old?.Title, @new.Title);
            AddAttributeChange(result, nameof(INOrganisationUnit.Kind), old?.Kind.ToString(), @new.Kind.ToString());
            AddAttributeChange(result, nameof(INOrganisationUnit.ParentId), ToText(old?.ParentId), ToText(@new.ParentId));
            AddAttributeChange(result, nameof(INOrganisationUnit.Person), ToText(old?.Person), ToText(@new.Person));
            AddAttributeChange(result, nameof(INOrganisationUnit.IsBoss), ToText(old?.IsBoss), ToText(@new.IsBoss));
            AddAttributeChange(result, nameof(INOrganisationUnit.IsDeleted), ToText(old?.IsDeleted), ToText(@new.IsDeleted));
            AddAttributeChange(result, nameof(INOrganisationUnit.IsCanceled), ToText(old?.IsCanceled), ToText(@new.IsCanceled));
            AddAttributeChange(result, nameof(INOrganisationUnit.VicePersons), ToText(old?.VicePersons), ToText(@new.VicePersons));
            AddAttributeChange(result, nameof(INOrganisationUnit.PermanentVicePersons), ToText(old?.PermanentVicePersons), ToText(@new.PermanentVicePersons));
            AddAttributeChange(result, nameof(INOrganisationUnit.GroupPersons), ToText(old?.GroupPersons), ToText(@new.GroupPersons));
            return result;
        }

        private static void AddPersonChange(List<PersonChangeData> result, string field, string oldValue, string newValue)
        {
            // Null and empty text compare as equal, so a field going from null to "" records
            // nothing. The stored values keep their original null or empty form. The comparison is
            // ordinal, so a change of letter case alone is recorded.
            if (!string.Equals(oldValue ?? string.Empty, newValue ?? string.Empty, StringComparison.Ordinal))
                result.Add(new PersonChangeData { FieldName = field, OldValue = oldValue, NewValue = newValue });
        }

        private static void AddAttributeChange(List<AttributeChangeData> result, string name, string oldValue, string newValue)
        {
            // Uses the same null-as-empty, ordinal test as AddPersonChange, but fills the
            // attribute entry type with Name instead of FieldName.
            if (!string.Equals(oldValue ?? string.Empty, newValue ?? string.Empty, StringComparison.Ordinal))
                result.Add(new AttributeChangeData { Name = name, OldValue = oldValue, NewValue = newValue });
        }

        /// <summary>
        /// A null flag stays null rather than becoming text, so it compares equal to an empty
        /// value. Otherwise the result is always "True" or "False" in any culture.
        /// </summary>
        private static string ToText(bool? value) => value?.ToString(CultureInfo.InvariantCulture);

        private static string ToText(int? value) => value?.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// An empty list joins to "", which the comparison treats like a null list, so going from
        /// no list to an empty list records nothing.
        /// </summary>
        private static string ToText(IEnumerable<int> ids) =>
            ids == null ? null : string.Join(",", ids.Select(x => x.ToString(CultureInfo.InvariantCulture)));
    }
}
