/*
 * Builds and parses the string keys under which settings are stored: "U" plus a person id, or "O"
 * plus an organisation unit id. GetPersonalSettingKeys lists the keys that apply to a person.
 * GetSettingsAsync fetches each key through the supplied delegate and sorts the results into
 * personal or common settings by prefix.
 */
using System;
using Welletec.Pilot.DataClasses;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Welletec.Pilot.Core
{
    public static class SettingsHelper
    {
        private const string PERSON_PREFIX = "U";
        private const string ORG_UNIT_PREFIX = "O";

        public static string GetUserKeyByPersonId(int personId)
        {
            return PERSON_PREFIX + personId;
        }

        public static string GetUserKeyByOrganisationUnitId(int organisationUnitId)
        {
            return ORG_UNIT_PREFIX + organisationUnitId;
        }

        public static string GetUserKey(INSettingsChange change)
        {
            // -1 marks an unset id. The org unit wins when both ids are set, so OrgUnitId 7 with
            // PersonId 3 gives "O7"; if both are unset, the method throws.
            if (change.OrgUnitId != -1)
                return GetUserKeyByOrganisationUnitId(change.OrgUnitId);

            if (change.PersonId != -1)
                return GetUserKeyByPersonId(change.PersonId);

            throw new InvalidOperationException();
        }

        public static bool TryParsePersonId(string userKey, out int personId)
        {
            // Stays -1 when the prefix does not match. If the prefix matches but the rest is not
            // an integer, int.TryParse leaves 0. "U42" gives 42 and "U-5" gives -5.
            personId = -1;
            return userKey.StartsWith(PERSON_PREFIX) &&
                   int.TryParse(userKey.Substring(PERSON_PREFIX.Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out personId);
        }

        public static bool TryParseOrganisationUnitId(string userKey, out int organisationUnitId)
        {
            organisationUnitId = -1;
            return userKey.StartsWith(ORG_UNIT_PREFIX) &&
                   int.TryParse(userKey.Substring(ORG_UNIT_PREFIX.Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out organisationUnitId);
        }

        public static IEnumerable<string> GetPersonalSettingKeys(INPerson person)
        {
            // Yields lazily: the person's own key comes first, then one key per org unit, with
            // duplicates kept.
            yield return GetUserKeyByPersonId(person.Id);
            foreach (var orgUnit in person.AllOrgUnits)
            {
                yield return GetUserKeyByOrganisationUnitId(orgUnit);
            }
        }

        public static async Task<DSettings> GetSettingsAsync(IEnumerable<string> userKeys, Func<string, Task<DSettingsCollection>> getSettings)
        {
            var result = new DSettings();
            foreach (var key in userKeys)
            {
                // Fetches keys one at a time. A null result becomes an empty collection, a
                // repeated id overwrites the earlier entry, and a key with neither prefix is
                // skipped.
                if (TryParsePersonId(key, out var personId))
                    result.PersonalSettings[personId] = await getSettings(key) ?? new DSettingsCollection();
                else if (TryParseOrganisationUnitId(key, out var organisationUnitId))
                    result.CommonSettings[organisationUnitId] = await getSettings(key) ?? new DSettingsCollection();
            }
            return result;
        }
    }
}
