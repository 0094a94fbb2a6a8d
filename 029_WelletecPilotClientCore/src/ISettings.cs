/*
 * Settings views: ISettingValue pairs one personal string with a collection of common strings, and
 * ISettings holds personal and common collections keyed by int, plus their data state and source.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore
{
    public interface ISettingValue
    {
        string Personal { get; }
        IReadOnlyCollection<string> Common { get; }
    }

    public interface ISettings
    {
        DataState DataState { get; }
        IReadOnlyDictionary<int, INSettingsCollection> PersonalSettings { get; }
        IReadOnlyDictionary<int, INSettingsCollection> CommonSettings { get; }
        INSettings Source { get; }
    }
}
