/*
 * Forwards a user's settings store to plugins across domains by reference. Reads and writes go
 * straight through, while subscriptions to a key are wrapped in CrossDomainObservable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Security.Permissions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    [Export(typeof(IPersonalSettings))]
    public class PersonalSettings : MarshalByRefObject, IPersonalSettings, IDisposable
    {
        private readonly IPersonalSettings _personalSettings;

        public PersonalSettings(IPersonalSettings personalSettings)
        {
            // A null store is rejected at construction, so later calls use the field without
            // checking it.
            _personalSettings = personalSettings ?? throw new ArgumentNullException("personalSettings");
        }

        public IObservable<KeyValuePair<string, string>> SubscribeSetting(string key)
        {
            // Builds a new wrapper on every call around the store's observable for that key; each
            // item is a key and value pair of strings.
            return new CrossDomainObservable<KeyValuePair<string, string>>(_personalSettings.SubscribeSetting(key));
        }

        public void ChangeSettingValue(string key, string value)
        {
           _personalSettings.ChangeSettingValue(key, value);
        }

        public string GetPersonalSettingValue(string key)
        {
            return _personalSettings.GetPersonalSettingValue(key);
        }

        /// <summary>
        /// For a key, the personal read yields one string, while the common read yields a read-only
        /// collection of strings.
        /// </summary>
        public IReadOnlyCollection<string> GetCommonSettingValue(string key)
        {
            return _personalSettings.GetCommonSettingValue(key);
        }

        [SecurityPermission(SecurityAction.Demand, Infrastructure = true)]
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Does not dispose the wrapped store.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
