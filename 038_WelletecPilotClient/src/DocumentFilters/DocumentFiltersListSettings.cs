/*
 * Keeps the named document filters stored under one settings key as a map from filter name to
 * expression text. The constructor loads the current value first and then subscribes for changes.
 * Each load replaces the whole map and asks the filters manager to rebuild its list.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.DocumentFilters
{
    public class DocumentFiltersListSettings : IDocumentFiltersListSettings, ISettingsListener
    {
        private readonly IDocumentFiltersManager _documentFiltersManager;
        private readonly string _settingsKey;
        private Dictionary<string, string> _filterItems = new Dictionary<string, string>();
        private ISettingValue _currentSettings;
        private readonly ICsvToDictionaryConverter _fromCsvConverter;
        
        private const char COLUMN_SEPARATOR = '|';

        public DocumentFiltersListSettings(IDocumentFiltersManager documentFiltersManager, ISettingsProvider settingsProvider, string settingsKey)
        {
            _documentFiltersManager = documentFiltersManager;
            _settingsKey = settingsKey;
            // Rows are split into columns on '|' before they become map entries.
            _fromCsvConverter = new CsvToDictionaryConverter().WithColumnDelimiter(COLUMN_SEPARATOR);

            var settingValue = settingsProvider.GetSettingValue(_settingsKey);
            OnSettingValueChanged(settingValue);

            settingsProvider.Subscribe(_settingsKey, this);
        }

        public IEnumerable<string> FilterNames => _filterItems.Keys;

        private void OnSettingValueChanged(ISettingValue settingValue)
        {
            _currentSettings = settingValue;
            // Only the common part of the setting is used, joined line by line. The result
            // replaces the previous map rather than merging into it.
            _filterItems = _fromCsvConverter.ParseCsvSync(_currentSettings?.JoinCommonOnly(Environment.NewLine));

            _documentFiltersManager?.InvalidateFilters();
        }

        public void Notify(string key, ISettingValue settingValue)
        {
            // The provider can notify this listener about other keys; those notifications are
            // ignored.
            if (key != _settingsKey)
                return;
            OnSettingValueChanged(settingValue);
        }

        public string TryGetFilterValue(string name)
        {
            // A name that is not in the map yields an empty string, not null.
            return _filterItems.TryGetValue(name, out var filterValue) ? filterValue : string.Empty;
        }
    }
}
