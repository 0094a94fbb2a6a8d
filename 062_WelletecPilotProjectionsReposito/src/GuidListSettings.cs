/*
 * Exposes one settings key as a set of GUIDs split out of separator-joined text, merging the
 * personal value with the common values when reading. The instance subscribes itself to the
 * provider, so Notify swaps in new values and drops the cached parse. AppendWith and Remove edit
 * only the personal part and write it back through the provider. Meanwhile _pendingPersonal
 * remembers locally added ids until a notification shows them in the personal value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class GuidListSettings : IGuidListSettings, ISettingsListener
    {
        private readonly ISettingsProvider _settingsProvider;
        private readonly string _settingsKey;
        private ISettingValue _currentSettings;
        private HashSet<Guid> _currentSettingsParsed;
        /// <summary>
        /// Public, mutable and static, so changing it affects parsing for every instance.
        /// </summary>
        public static string Separator = ";";

        public GuidListSettings(ISettingsProvider settingsProvider, string settingsKey)
        {
            _settingsProvider = settingsProvider;
            _settingsKey = settingsKey;
            _currentSettings = _settingsProvider.GetSettingValue(_settingsKey);
            _settingsProvider.Subscribe(_settingsKey, this);
        }

        public string Key => _settingsKey;

        public IEnumerable<Guid> GetIds()
        {
            // Parsed lazily and cached until Notify clears the cache.
            return _currentSettingsParsed ?? (_currentSettingsParsed = Parse(_currentSettings));
        }

        public void Subscribe(ISettingsListener target)
        {
            _settingsProvider.Subscribe(_settingsKey, target);
        }

        public static HashSet<Guid> Parse(ISettingValue settingValue)
        {
            return Parse(settingValue.Join(Separator));
        }

        private static HashSet<Guid> Parse(string value)
        {
            var ids = new HashSet<Guid>();
            if (value != null)
            {
                // Empty pieces are dropped and pieces that are not GUIDs are ignored, so
                // "x;;<guid>" yields only that GUID. Duplicates collapse in the set.
                var items = value.Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in items)
                {
                    if (Guid.TryParse(item, out var id))
                    {
                        ids.Add(id);
                    }
                }
            }
            return ids;
        }

        public void AppendWith(IEnumerable<Guid> ids)
        {
            var currentPersonal = Parse(_currentSettings.Personal ?? string.Empty);
            
            // Pending ids let a second call made before the provider notifies still include the
            // first call's ids. For example, AppendWith(A) then AppendWith(B) writes both A and B
            // even while Personal still lacks A.
            _pendingPersonal.UnionWith(ids);
            currentPersonal.UnionWith(_pendingPersonal);
            
            var personalValue = string.Join(Separator, currentPersonal);
            UpdateCurrentSettings(personalValue);
        }

        public bool CanRemove(IEnumerable<Guid> ids)
        {
            var commonWithTarget = Parse(_currentSettings.JoinCommonOnly(Separator));
            // True only when none of the ids come from a common value. Ids that are only personal
            // may be removed.
            return !commonWithTarget.Intersect(ids).Any();
        }

        public void Remove(IEnumerable<Guid> ids)
        {
            var currentPersonal = Parse(_currentSettings.Personal ?? string.Empty);
            currentPersonal.UnionWith(_pendingPersonal);
            currentPersonal.ExceptWith(ids);
            // Also dropped from pending, otherwise a later AppendWith would write them back.
            _pendingPersonal.ExceptWith(ids);
            UpdateCurrentSettings(string.Join(Separator, currentPersonal));
        }

        public void Notify(string key, ISettingValue value)
        {
            if (key == _settingsKey && value != null)
            {
                _currentSettings = value;
                _currentSettingsParsed = null;
                // Ids that now appear in the personal value are no longer pending. Parse accepts a
                // null Personal and yields an empty set.
                _pendingPersonal.ExceptWith(Parse(_currentSettings?.Personal));
            }
        }

        private void UpdateCurrentSettings(string value)
        {
            // The provider is called only when the joined text differs from the current personal
            // value.
            if (_currentSettings.Personal != value)
            {
                _settingsProvider.ChangePersonalSettingValue(_settingsKey, value);
            }
        }

        private readonly HashSet<Guid> _pendingPersonal = new HashSet<Guid>();
    }
}
