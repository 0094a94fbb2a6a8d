/*
 * Keeps one setting as a set of GUIDs stored as text split by Separator. It caches the provider's
 * current value and replaces that cache whenever the provider calls Notify for this key. Reads
 * parse the whole joined value. AppendWith and Remove rebuild only the personal part and write it
 * back through the provider, so GetIds shows an edit only after the provider notifies. CanRemove
 * tells callers beforehand whether ids sit in the common part, which the personal edits cannot
 * reach.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures
{
    /// <summary>
    /// Представляет настройки, содержащие в себе список идентификаторов.
    /// Служит для упрощения доступа к списку идентификаторов и их обновления.
    /// </summary>
    internal class GuidListSettings : IGuidListSettings, ISettingsListener
    {
        public static string Separator = ";";

        private readonly ISettingsProvider _settingsProvider;
        private readonly string _settingsKey;

        private ISettingValue _currentSettings;

        public GuidListSettings(ISettingsProvider settingsProvider, string settingsKey)
        {
            _settingsProvider = settingsProvider;
            _settingsKey = settingsKey;
            // The value is read before subscribing; a null value is kept, and GetIds then returns
            // an empty set.
            _currentSettings = _settingsProvider.GetSettingValue(_settingsKey);

            _settingsProvider.Subscribe(_settingsKey, this);
        }

        public string Key => _settingsKey;

        public ISettingsProvider SettingsProvider => _settingsProvider;

        public IEnumerable<Guid> GetIds()
        {
            var settings = _currentSettings;

            if (settings == null)
            {
                return new HashSet<Guid>();
            }

            // A new set is built on every call, so callers may change the result without touching
            // the cache.
            return Parse(settings);
        }

        public static IEnumerable<Guid> Parse(ISettingValue settingValue)
        {
            var value = settingValue.Join(Separator);

            return Parse(value);
        }

        private static HashSet<Guid> Parse(string value)
        {
            var result = new HashSet<Guid>();

            if (value == null)
            {
                return result;
            }

            // Empty entries are dropped and tokens that are not GUIDs are skipped silently; for
            // example "x;;y;x;bad", where x and y are valid GUIDs, gives a set of two ids.
            var stringIds = value.Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var stringId in stringIds)
            {
                if (Guid.TryParse(stringId, out var parsedId))
                {
                    result.Add(parsedId);
                }
            }

            return result;
        }

        /// <summary>
        /// Добавляет ид-ы. Обновление настроек вызывается сразу после добавления.
        /// </summary>
        public void AppendWith(IEnumerable<Guid> ids)
        {
            // Only the personal part is edited; an id already present adds nothing to the set.
            var personalIdsSet = Parse(_currentSettings?.Personal ?? string.Empty);

            foreach (var id in ids)
            {
                personalIdsSet.Add(id);
            }

            var joinedNewPersonalIds = string.Join(Separator, personalIdsSet);

            UpdateCurrentSettings(joinedNewPersonalIds);
        }

        /// <summary>
        /// Удаляет ид-ы.
        /// </summary>
        public void Remove(IEnumerable<Guid> ids)
        {
            var personalIdsSet = Parse(_currentSettings.Personal ?? string.Empty);

            foreach (var id in ids)
            {
                personalIdsSet.Remove(id);
            }

            var joinedNewPersonalIds = string.Join(Separator, personalIdsSet);

            UpdateCurrentSettings(joinedNewPersonalIds);
        }

        public bool CanRemove(IEnumerable<Guid> ids)
        {
            // Only the common part is checked, because Remove edits the personal part alone; one
            // shared id is enough to return false.
            var commonIds = Parse(_currentSettings.JoinCommonOnly(Separator));
            var includesCommon = commonIds.Intersect(ids).Any();

            return !includesCommon;
        }

        public void Subscribe(ISettingsListener target)
        {
            _settingsProvider.Subscribe(_settingsKey, target);
        }

        public void Notify(string key, ISettingValue value)
        {
            if (key != _settingsKey)
            {
                return;
            }

            _currentSettings = value;
        }

        private void UpdateCurrentSettings(string value)
        {
            // Equal text means nothing changed, so no write is sent; the cache is not updated here
            // and changes only when Notify arrives.
            if (_currentSettings?.Personal == value)
            {
                return;
            }

            _settingsProvider.ChangePersonalSettingValue(_settingsKey, value);
        }
    }
}
