/*
 * Builds, for every setting key, a value that combines the current person's personal value with
 * common values from each of that person's org units. These values are kept in a concurrent
 * dictionary, and key subscribers are told when a value changes or disappears. The constructor
 * loads everything once and then subscribes to settings and person updates, both of which trigger
 * a full rebuild through ReloadSettings and UpdateSettings. ChangePersonalSettingValue only sends
 * a change to the repository, so the cache changes when the repository notifies back.
 * SettingsNotifier holds subscribers weakly and calls them synchronously. WorkfoldersProvider
 * binds a GuidListSettings base to the workfolders key.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class SettingsProvider : ISettingsProvider,
        IListener<INSettings>,
        IDispatchingListener,
        IListener<INPerson>
    {
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly ISettings _source;
        /// <summary>
        /// Keys are added and removed only by UpdateSettings. Readers use GetSettingValue.
        /// </summary>
        private readonly ConcurrentDictionary<string, ISettingValue> _settings = new ConcurrentDictionary<string, ISettingValue>();
        private readonly SettingsNotifier _notifier = new SettingsNotifier();

        public SettingsProvider(IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
        {
            _repository = repository;
            _dispatcher = dispatcher;
            _source = repository.GetPersonalSettings();
            // Loaded before subscribing, so the cache is filled even if no update notification
            // ever arrives.
            ReloadSettings();
            repository.Subscribe((IListener<INSettings>)this);
            repository.Subscribe((IListener<INPerson>)this);
        }

        public IContextThreadDispatcher Dispatcher => _dispatcher;

        public ISettingValue GetSettingValue(string key)
        {
            // A missing key yields SettingValue.Null rather than null, but removal notifications
            // pass null to listeners.
            if (!_settings.TryGetValue(key, out var value))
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

        /// <summary>
        /// Does not touch _settings: GetSettingValue returns the old value until the repository
        /// reports the change and a reload runs. Each call sends a change with a fresh Identity.
        /// </summary>
        public void ChangePersonalSettingValue(string key, string value)
        {
            var person = _repository.CurrentPerson();
            var change = new DSettingsChange
            {
                Identity = Guid.NewGuid(),
                PersonId = person.Id,
                Key = key,
                Value = value
            };
            _repository.ChangeSettings(change);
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
            // With no current person, the cache and subscribers are left exactly as they were.
            var person = _repository.CurrentPerson();
            if (person == null)
                return;

            var settings = new Dictionary<string, SettingValue>();
            // Takes only the entries stored under the current person's id. Each inner pair maps a
            // setting key to that person's value.
            foreach (var kvp in _source.Source.PersonalSettings
                         .Where(x => x.Key == person.Id)
                         .SelectMany(x => x.Value.Values))
            {
                if (!settings.TryGetValue(kvp.Key, out var value))
                {
                    value = new SettingValue();
                    settings[kvp.Key] = value;
                }
                value.Personal = kvp.Value;
            }
            // Org unit ids are visited in descending order, so each Common list runs from highest
            // id to lowest. For example, units {3, 7, 5} add unit 7's entry, then 5's, then 3's.
            // ToArray takes a snapshot first.
            foreach (var ouId in person.AllOrgUnits.OrderByDescending(x => x).ToArray())
            {
                if (_source.Source.CommonSettings.TryGetValue(ouId, out var orgUnitSettings))
                    foreach (var entry in orgUnitSettings.Values)
                    {
                        if (!settings.TryGetValue(entry.Key, out var value))
                        {
                            value = new SettingValue();
                            settings[entry.Key] = value;
                        }
                        value.Common.Add(entry.Value);
                    }
            }

            UpdateSettings(settings);
        }

        private void UpdateSettings(Dictionary<string, SettingValue> settings)
        {
            foreach (var x in settings)
            {
                var key = x.Key;
                var newValue = x.Value;

                // A change is counted when the key is new or when SettingValue.Equals reports a
                // difference. An equal value still replaces the stored instance but sends no
                // notification.
                var changed = !(_settings.TryGetValue(key, out var value) && value.Equals(newValue));
                _settings[key] = newValue;
                if (changed)
                    _notifier.Notify(key, newValue);
            }

            // Keys absent from the rebuilt set are removed and announced with a null value. ToList
            // fixes the key list before any removal.
            foreach (var key in _settings.Keys.Except(settings.Keys).Where(x => x != null).ToList())
            {
                _settings.TryRemove(key, out var _);
                _notifier.Notify(key, null);
            }
        }

        /// <summary>
        /// Per-key subscriber lists of weak references. A listener kept alive only by this notifier
        /// can be collected and silently stop receiving calls.
        /// </summary>
        class SettingsNotifier
        {
            private static readonly ReferenceEqualityComparer<ISettingsListener> _comparer =
                new ReferenceEqualityComparer<ISettingsListener>();

            private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
            private readonly Dictionary<string, List<WeakReference>> _listeners = new Dictionary<string, List<WeakReference>>();

            public void Subscribe(string key, ISettingsListener listener)
            {
                _lock.EnterWriteLock();
                try
                {
                    if (!_listeners.TryGetValue(key, out var list))
                    {
                        list = new List<WeakReference>();
                        _listeners[key] = list;
                    }
                    list.Add(new WeakReference(listener));
                }
                finally
                {
                    _lock.ExitWriteLock();
                }
            }

            public void Unsubscribe(string key, ISettingsListener listener)
            {
                _lock.EnterWriteLock();
                try
                {
                    if (_listeners.TryGetValue(key, out var list))
                    {
                        // Removes every reference to this instance. An emptied list stays in the
                        // dictionary under its key.
                        list.RemoveAll(x => listener == x.Target);
                    }
                }
                finally
                {
                    _lock.ExitWriteLock();
                }
            }

            public void Notify(string key, ISettingValue value)
            {
                // Reference equality, so an instance subscribed twice under a key is called once.
                var set = new HashSet<ISettingsListener>(_comparer);

                _lock.EnterReadLock();
                try
                {
                    if (_listeners.TryGetValue(key, out var list))
                    {
                        foreach (var reference in list.ToArray())
                        {
                            if (reference.Target is ISettingsListener l)
                                set.Add(l);
                            else
                                list.Remove(reference);
                        }
                    }
                }
                finally
                {
                    _lock.ExitReadLock();
                }

                // Called synchronously on the thread running the reload, outside the lock. A
                // listener can therefore subscribe or unsubscribe from inside its Notify.
                foreach (var listener in set)
                    listener.Notify(key, value);
            }
        }
    }

    /// <summary>
    /// Binds the GuidListSettings base to the workfolders list key of the given settings provider.
    /// </summary>
    class WorkfoldersProvider : GuidListSettings
    {
        public WorkfoldersProvider(ISettingsProvider settingsProvider)
            : base(settingsProvider, SystemSettingsKeys.WorkfoldersList)
        {
        }

    }
}
