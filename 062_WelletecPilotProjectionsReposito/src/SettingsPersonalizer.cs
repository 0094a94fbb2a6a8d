/*
 * Produces one effective settings collection for a person. It stacks the common settings of each
 * of the person's org units, then the person's own settings, and later layers override earlier
 * ones key by key. With no person, only DSettingsCollection.Empty is merged.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class SettingsPersonalizer
    {
        private readonly INPerson _person;

        public SettingsPersonalizer(INPerson person)
        {
            _person = person;
        }

        public INSettingsCollection Personalize(INSettings settings)
        {
            var settingsByPriority = new List<INSettingsCollection>();
            settingsByPriority.AddRange(GetCommonSettings(settings));
            settingsByPriority.Add(GetPersonalSettings(settings));
            return Merge(settingsByPriority);
        }

        private IEnumerable<INSettingsCollection> GetCommonSettings(INSettings settings)
        {
            if (_person == null)
            {
                return Enumerable.Empty<INSettingsCollection>();
            }

            var result = new List<INSettingsCollection>();
            // AllOrgUnits is walked in reverse, so its first entry is merged last and wins over
            // the other org units. Org units with no stored common settings are skipped.
            foreach (var ouId in _person.AllOrgUnits.Reverse())
            {
                if (settings.CommonSettings.TryGetValue(ouId, out var storage))
                {
                    result.Add(storage);
                }
            }
            return result;
        }

        private INSettingsCollection GetPersonalSettings(INSettings settings)
        {
            var result = DSettingsCollection.Empty;
            // With no person, or no stored personal entry for the person's Id, the empty
            // collection becomes the top layer.
            if (_person != null && settings.PersonalSettings.TryGetValue(_person.Id, out var storage))
            {
                result = storage;
            }

            return result;
        }

        private static INSettingsCollection Merge(IEnumerable<INSettingsCollection> settingsByPriority)
        {
            var merged = new DSettingsCollection();

            foreach (var storage in settingsByPriority)
            {
                foreach (var value in storage.Values)
                {
                    if (value.Value != null)
                    {
                        // Null values are skipped, so they never erase a lower-priority value. For
                        // example, an org unit setting k=1 with a personal k=null gives k=1.
                        merged.Values[value.Key] = value.Value;
                    }
                }
            }

            return merged;
        }
    }
}
