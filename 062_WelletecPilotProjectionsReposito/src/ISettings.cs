/*
 * Personal and common settings collections keyed by int, together with a load state and the
 * underlying INSettings.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface ISettings
    {
        DataState DataState { get; }
        IReadOnlyDictionary<int, INSettingsCollection> PersonalSettings { get; }
        IReadOnlyDictionary<int, INSettingsCollection> CommonSettings { get; }
        INSettings Source { get; }
    }
}
