/*
 * Keeps locally made settings changes pending until an upload confirms them. Each pending change
 * is written to local storage, kept in memory and queued for upload, and the constructor reloads
 * and re-queues the stored ones. When a save completes, the change's value goes into the stored
 * settings for its user key, the change is dropped from memory and storage, and the listener is
 * told. ApplyChanges overlays the pending changes on a copy of fetched settings, and MergeSettings
 * lays one settings set over another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    class LocalSettingsChanges
    {
        private readonly ILocalStorage _localStorage;
        private readonly IDataProviderListener _listener;
        private readonly ISettingsUploadQueue _uploadQueue;
        /// <summary>
        /// Pending changes in arrival order; ApplyChanges replays them in this order, so a later
        /// change to the same key wins.
        /// </summary>
        private readonly List<INSettingsChange> _changes = new List<INSettingsChange>();

        public LocalSettingsChanges(ILocalStorage localStorage, IDataProviderListener listener, ISettingsUploadQueue uploadQueue)
        {
            _localStorage = localStorage;
            _listener = listener;
            _uploadQueue = uploadQueue;
            LoadLocalChanges();
        }

        private void LoadLocalChanges()
        {
            foreach (var change in _localStorage.LoadLocalSettingsChanges())
            {
                _changes.Add(change);
                _uploadQueue.Enqueue(change);
            }
        }

        public void AddChange(INSettingsChange change)
        {
            // Persisting first lets the change survive a restart, when LoadLocalChanges queues it
            // again.
            _localStorage.AddLocalSettingsChange(change);
            _changes.Add(change);
            _uploadQueue.Enqueue(change);
        }

        public void SaveCompleted(Guid identity)
        {
            // First throws if no pending change has this identity, for example on a second
            // completion for the same change.
            var change = _changes.First(x => x.Identity == identity);
            var settingsUserKey = SettingsHelper.GetUserKey(change);

            var settingsCollection = _localStorage.GetSettings(settingsUserKey);
            // With no stored collection for this user key yet, an empty one is started.
            settingsCollection = settingsCollection ?? new DSettingsCollection();
            settingsCollection.Values[change.Key] = change.Value;
            _localStorage.UpdateSettings(settingsUserKey, settingsCollection);

            // Removal comes after the update, so if the update throws, the change stays pending.
            _changes.Remove(change);
            _localStorage.RemoveLocalSettingsChange(change);
            _listener.SettingsChangeCompleted(identity);
        }

        public INSettings ApplyChanges(INSettings settings)
        {
            var result = settings.Clone();
            foreach (var change in _changes)
            {
                // -1 marks no target; a change with both ids set updates both common and personal
                // settings.
                if (change.OrgUnitId != -1)
                    UpdateValue(result.CommonSettings, change.OrgUnitId, change.Key, change.Value);
                if (change.PersonId != -1)
                    UpdateValue(result.PersonalSettings, change.PersonId, change.Key, change.Value);
            }
            return result;
        }

        /// <summary>
        /// Creates the per-user collection if missing, then overwrites any existing value for the
        /// key.
        /// </summary>
        private void UpdateValue(Dictionary<int, DSettingsCollection> dictionary, int userKey, string key, string value)
        {
            if (!dictionary.TryGetValue(userKey, out var settings))
            {
                settings = new DSettingsCollection();
                dictionary[userKey] = settings;
            }
            settings.Values[key] = value;
        }

        public INSettings MergeSettings(INSettings oldSettings, INSettings settings)
        {
            // Per user and key, values from settings replace those in oldSettings, and keys found
            // only in oldSettings stay: {A=1,B=2} merged with {B=3} gives {A=1,B=3}.
            var result = oldSettings.Clone();
            foreach (var kvp in settings.CommonSettings)
            {
                foreach (var settingsKvp in kvp.Value.Values)
                {
                    var key = settingsKvp.Key;
                    var value = settingsKvp.Value;
                    UpdateValue(result.CommonSettings, kvp.Key, key, value);
                }
            }
            
            foreach (var kvp in settings.PersonalSettings)
            {
                foreach (var settingsKvp in kvp.Value.Values)
                {
                    var key = settingsKvp.Key;
                    var value = settingsKvp.Value;
                    UpdateValue(result.PersonalSettings, kvp.Key, key, value);
                }
            }
            return result;
        }
    }
}
