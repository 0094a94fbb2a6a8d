/*
 * Keeps an in-memory table of setting values for the current person and tells per-key listeners
 * when a value changes. Each value merges the person's own personal settings with the common
 * settings of every org unit they belong to. The constructor subscribes to settings and person
 * notifications from the projections repository, then builds the table once. Every later
 * notification rebuilds the table from scratch. UpdateSettings compares the rebuilt table with the
 * previous one, so listeners hear only about keys that were added, changed or removed.
 * ChangePersonalSettingValue writes through the repository and never edits the table, which
 * changes only on a rebuild.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Data
{
    public class SettingsProvider : ISettingsProvider,
                                    IListener<INSettings>,
                                    IListener<INPerson>
    {
        private readonly IProjectionsRepository _repository;
        private readonly ISettings _source;
        private readonly Dictionary<string, ISettingValue> _settings = new Dictionary<string, ISettingValue>();
        private readonly SettingsNotifier _notifier = new SettingsNotifier();

        public SettingsProvider(IProjectionsRepository repository)
        {
            _repository = repository;
            _source = repository.GetPersonalSettings();

            // The casts pick a Subscribe overload, because this class implements both listener
            // interfaces.
            repository.Subscribe((IListener<INSettings>)this);
            repository.Subscribe((IListener<INPerson>)this);
            ReloadSettings();
        }

        public ISettingValue GetSettingValue(string key)
        {
            ISettingValue value;
            // A missing key yields SettingValue.Null rather than a null reference, so callers can
            // use the result directly.
            if (!_settings.TryGetValue(key, out value))
                return SettingValue.Null;

            return value;
        }

        public void Subscribe(string key, ISettingsListener listener)
        {
            _notifier.Subscribe(key, listener);
        }

        public void Unsubscribe(string key, ISettingsListener listener)
        {
            _notifier.Unsubscribe(key, listener);
        }

        public void ChangePersonalSettingValue(string key, string value)
        {
            var currentPerson = _repository.CurrentPerson();
            // Each change gets a fresh Guid identity and is attributed to the person current at
            // call time.
            var settingsChange = new DSettingsChange
            {
                Identity = Guid.NewGuid(),
                PersonId = currentPerson.Id,
                Key = key,
                Value = value
            };
            _repository.ChangeSettings(settingsChange);
        }

        void IListener<INSettings>.Notify(IEnumerable<INSettings> e)
        {
            ReloadSettings();
        }

        void IListener<INPerson>.Notify(IEnumerable<INPerson> e)
        {
            ReloadSettings();
        }

        private void ReloadSettings()
        {
            INPerson currentPerson = _repository.CurrentPerson();
            // With no current person, the previous table is kept and no listener is notified.
            if (currentPerson == null) return;

            var createSettings = this._source.Source.PersonalSettings;
            var newSettings = new Dictionary<string, SettingValue>();

            // Keeps only the entries for the current person's id and flattens all their
            // collections into one sequence of key/value pairs.
            var personalSettings = createSettings
                                    .Where(x => x.Key == currentPerson.Id)
                                        .SelectMany(x => x.Value.Values);
            foreach (var setting in personalSettings)
            {
                SettingValue item;
                if (!newSettings.TryGetValue(setting.Key, out item))
                {
                    item = new SettingValue();
                    newSettings[setting.Key] = item;
                }

                // If a key appears more than once, later entries overwrite earlier ones, so the
                // last personal value wins.
                item.Personal = setting.Value;
            }

            // Common values are appended in AllOrgUnits order. A key defined by two org units ends
            // up with two entries in Common, alongside any personal value.
            foreach (var orgUnitId in currentPerson.AllOrgUnits)
            {
                INSettingsCollection value;
                if (this._source.Source.CommonSettings.TryGetValue(orgUnitId, out value))
                {
                    foreach (var setting in value.Values)
                    {
                        SettingValue item;
                        if (!newSettings.TryGetValue(setting.Key, out item))
                        {
                            item = new SettingValue();
                            newSettings[setting.Key] = item;
                        }

                        item.Common.Add(setting.Value);
                    }
                }
            }

            UpdateSettings(newSettings);
        }

        private void UpdateSettings(Dictionary<string, SettingValue> settings)
        {
            foreach (var keyvalue in settings)
            {
                var value = keyvalue.Value;
                ISettingValue v;
                // Notifies when the key is new or the rebuilt value is not Equals to the stored
                // one. Unchanged keys stay silent.
                var notify = !_settings.TryGetValue(keyvalue.Key, out v) || !v.Equals(value);

                _settings[keyvalue.Key] = value;
                if (notify)
                {
                    _notifier.Notify(keyvalue.Key, value);
                }
            }

            // These are the keys that were stored before but are absent from the rebuild. They are
            // dropped, and their listeners get a null value.
            var keys = _settings.Keys.Except(settings.Keys).Where(x => x != null).ToList();
            foreach (var key in keys)
            {
                _settings.Remove(key);
                _notifier.Notify(key, null);
            }
        }

        private class SettingsNotifier
        {
            /// <summary>
            /// Listeners are held as weak references, so subscribing does not keep a listener
            /// alive.
            /// </summary>
            private readonly Dictionary<string, List<WeakReference>> _listeners
              = new Dictionary<string, List<WeakReference>>();

            public void Subscribe(string key, ISettingsListener listener)
            {
                List<WeakReference> l;
                if (!_listeners.TryGetValue(key, out l))
                {
                    l = new List<WeakReference>();
                    _listeners[key] = l;
                }

                l.Add(new WeakReference(listener));
            }

            public void Unsubscribe(string key, ISettingsListener listener)
            {
                List<WeakReference> l;
                if (_listeners.TryGetValue(key, out l))
                {
                    // Matches by reference against each stored target, removing every registration
                    // of that listener under the key.
                    l.RemoveAll(x => listener == x.Target);
                }
            }

            public void Notify(string key, ISettingValue value)
            {
                List<WeakReference> l;
                if (_listeners.TryGetValue(key, out l))
                {
                    // Iterates over a copy, so entries whose target has been collected can be
                    // removed from the list during the loop.
                    foreach (var item in l.ToArray())
                    {
                        var target = item.Target as ISettingsListener;
                        if (target != null)
                        {
                            target.Notify(key, value);
                        }
                        else
                        {
                            l.Remove(item);
                        }
                    }
                }
            }
        }
    }
}
