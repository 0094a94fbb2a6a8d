/*
 * Turns a settings record into immutable dictionaries of wrapped collections and copies them back
 * into a new record through Clone.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Read-only personal and common settings, keyed by person or organisation unit id.
    /// </summary>
    public class NSettings : INSettings
    {
        public NSettings(DSettings source)
        {
            // Both dictionaries are built once here, with each collection wrapped, so changes to
            // the source record do not show.
            PersonalSettings = source.PersonalSettings.ToDictionary(x => x.Key, x => (INSettingsCollection)new NSettingsCollection(x.Value));
            CommonSettings = source.CommonSettings.ToDictionary(x => x.Key, x => (INSettingsCollection)new NSettingsCollection(x.Value));
        }

        public IReadOnlyDictionary<int, INSettingsCollection> PersonalSettings { get; }

        public IReadOnlyDictionary<int, INSettingsCollection> CommonSettings { get; }

        public DSettings Clone()
        {
            // The clone is a new record filled, key by key, from each collection's Dto.
            var clone = new DSettings();
            foreach (var pair in PersonalSettings)
                clone.PersonalSettings[pair.Key] = pair.Value.Dto;
            foreach (var pair in CommonSettings)
                clone.CommonSettings[pair.Key] = pair.Value.Dto;
            return clone;
        }
    }
}
