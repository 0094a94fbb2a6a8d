/*
 * Personal and common settings collections, each keyed by an int id, clonable into DSettings.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public interface INSettings : IClonableTo<DSettings>
    {
        IReadOnlyDictionary<int, INSettingsCollection> PersonalSettings { get; }

        IReadOnlyDictionary<int, INSettingsCollection> CommonSettings { get; }
    }
}
