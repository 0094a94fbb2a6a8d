/*
 * Exposes personal and common settings collections, each keyed by an int, and is clonable to
 * DSettings.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface INSettings : IClonableTo<DSettings>
    {
        IReadOnlyDictionary<int,INSettingsCollection> PersonalSettings { get; }
        IReadOnlyDictionary<int, INSettingsCollection> CommonSettings { get; }
    }
}
