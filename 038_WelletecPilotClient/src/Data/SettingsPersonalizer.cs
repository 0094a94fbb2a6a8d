/*
 * Builds one effective settings collection for a person by layering stored settings.
 * Organisation-unit settings come first and the person's own settings come last. Merge lets a
 * later layer overwrite earlier values key by key, so personal values win. With no person, no unit
 * settings are used and the personal layer is DSettingsCollection.Empty.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Data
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

            var collections = new List<INSettingsCollection>();
            // AllOrgUnits is walked in reverse, so the unit listed last is added first and is
            // overridden by the units listed before it. Units with no stored settings are skipped.
            foreach(var unit in _person.AllOrgUnits.Reverse())
            {
                INSettingsCollection collection;
                if (settings.CommonSettings.TryGetValue(unit, out collection))
                {
                    collections.Add(collection);
                }
            }
            return collections;
        }

        private INSettingsCollection GetPersonalSettings(INSettings settings)
        {
            var personalCollection = DSettingsCollection.Empty;
            
            INSettingsCollection storedCollection;
            if (_person != null && settings.PersonalSettings.TryGetValue(_person.Id, out storedCollection))
            {
                personalCollection = storedCollection;
            }

            return personalCollection;
        }

        private static INSettingsCollection Merge(IEnumerable<INSettingsCollection> settingsByPriority)
        {
            var settings = new DSettingsCollection();
            foreach (var collection in settingsByPriority)
            {
                foreach (var keyValue in collection.Values)
                {
                    // A null value never overwrites, so a key that is null in a later layer keeps
                    // the earlier layer's value instead of clearing it. Example: a unit with X=1
                    // and personal X=null gives X=1.
                    if (keyValue.Value != null)
                        settings.Values[keyValue.Key] = keyValue.Value;
                }
            }
            return settings;
        }
    }
}
