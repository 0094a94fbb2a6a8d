/*
 * Reads and writes settings for the plugin through ISettingsProvider. Each read fetches the
 * provider's value for the key and returns either its personal part or its common part. Writes go
 * only to the personal value. Each subscription creates an observable that is tracked so it can be
 * disposed.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class PluginPersonalSettings: IPersonalSettings
    {
        private readonly ISettingsProvider _settingsProvider;
        private readonly DisposableObjects _disposable = new DisposableObjects();

        public PluginPersonalSettings(ISettingsProvider settingsProvider)
        {
            if (settingsProvider == null)
                throw new ArgumentNullException("settingsProvider");
            _settingsProvider = settingsProvider;
        }

        /// <summary>
        /// Each call creates a new observable for the key and adds it to _disposable, so Dispose of
        /// this object also disposes every observable it has handed out.
        /// </summary>
        public IObservable<KeyValuePair<string, string>> SubscribeSetting(string key)
        {
            return _disposable.Add(new ObservablePersonalSettings(_settingsProvider, key));
        }

        public void ChangeSettingValue(string key, string value)
        {
            _settingsProvider.ChangePersonalSettingValue(key, value);
        }

        public string GetPersonalSettingValue(string key)
        {
            return _settingsProvider.GetSettingValue(key).Personal;
        }

        public IReadOnlyCollection<string> GetCommonSettingValue(string key)
        {
            return _settingsProvider.GetSettingValue(key).Common;
        }

        public void Dispose()
        {
			_disposable?.Dispose();
		}
    }
}
