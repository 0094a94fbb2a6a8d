/*
 * Holds the common and personal annotation filter lists for one settings key, as dictionaries
 * parsed from '|'-delimited CSV. The constructor loads the current value before subscribing, and
 * each later Notify for the same key parses both lists again.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Xps.Annotations
{
    public class AnnotationFiltersListSettings : IAnnotationFiltersListSettings, ISettingsListener
    {
        /// <summary>
        /// This column delimiter is used to configure both the reading and the writing converter.
        /// </summary>
        private const char COLUMN_SEPARATOR = '|';

        private readonly ISettingsProvider _settingsProvider;
        private readonly string _settingsKey;
        private readonly ICsvToDictionaryConverter _fromCsvConverter;
        private readonly IDictionaryToCsvConverter _toCsvConverter;
        private ISettingValue _currentSettings;

        public AnnotationFiltersListSettings(ISettingsProvider settingsProvider,string settingsKey)
        {
            _settingsProvider = settingsProvider;
            _settingsKey = settingsKey;
            _fromCsvConverter = new CsvToDictionaryConverter().WithColumnDelimiter(COLUMN_SEPARATOR);
            _toCsvConverter = new DictionaryToCsvConverter().WithColumnDelimiter(COLUMN_SEPARATOR).WithEmptyValues().WithEscapingValues();
            var settings = _settingsProvider.GetSettingValue(_settingsKey);
            // The initial value is parsed before Subscribe, so both properties are filled before
            // any change notification can be handled.
            ReloadFilterSettings(settings);
            _settingsProvider.Subscribe(_settingsKey, this);
        }

        public IDictionary<string, string> CommonFilters { get; private set; }
        
        public IDictionary<string, string> PersonalFilters { get; private set; }
        
        public void Notify(string key, ISettingValue value)
        {
            // Notifications for other keys leave the filters untouched.
            if (key != _settingsKey)
                return;
            
            ReloadFilterSettings(value);
        }

        private void ReloadFilterSettings(ISettingValue settingValue)
        {
            // Both properties are reassigned on every reload, so callers need to read them again
            // after a change rather than keep an earlier reference.
            _currentSettings = settingValue;
            // All common parts are joined with line breaks into one CSV text. For a null setting
            // value, the ?. operators pass null to the parser for both lists.
            CommonFilters = _fromCsvConverter.ParseCsvSync(_currentSettings?.JoinCommonOnly(Environment.NewLine));
            PersonalFilters = _fromCsvConverter.ParseCsvSync(_currentSettings?.Personal);
        }
    }
}
