/*
 * Reads and writes string settings by key. SubscribeSetting streams key/value pairs, and
 * GetCommonSettingValue returns several strings rather than one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Welletec.Pilot.SDK
{
    public interface IPersonalSettings
    {
        IObservable<KeyValuePair<string, string>> SubscribeSetting(string key);
        void ChangeSettingValue(string key, string value);
        string GetPersonalSettingValue(string key);
        IReadOnlyCollection<string> GetCommonSettingValue(string key);
    }
}
