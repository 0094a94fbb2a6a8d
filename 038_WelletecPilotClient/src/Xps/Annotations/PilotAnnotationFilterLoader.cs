/*
 * Reads named annotation filters from a system setting and hands them to a callback.
 * StartListening stores the callback, applies the setting's current value at once and then
 * subscribes for changes. Each later notification for the same key rebuilds the whole filter list.
 * The setting's common part is joined with newlines and parsed as pipe-delimited CSV into caption
 * and search-string pairs.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations.Filters;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.XpsRender.Annotations.Filter;

namespace Welletec.Pilot.Client.Xps.Annotations
{
    public class PilotAnnotationFilterLoader : ISettingsListener
    {
        private const char COLUMN_SEPARATOR = '|';
        private readonly AnnotationSearchExpressionContext _searchExpressionConverter;
        private readonly IContextWrapper _context;
        private readonly ICsvToDictionaryConverter _fromCsvConverter;
        private readonly IDictionaryToCsvConverter _toCsvConverter;
        private readonly string _settingsKey = Welletec.Pilot.Common.SystemSettingsKeys.AnnotationFilterFeatureKey;
        private IAnnotationFilters _callback;
        private List<IAnnotationFilterItem> _commonFilterItems;

        public PilotAnnotationFilterLoader(IContextWrapper context, IDialogService dialogService)
        {
            _context = context;
            _fromCsvConverter = new CsvToDictionaryConverter().WithColumnDelimiter(COLUMN_SEPARATOR);

            _toCsvConverter = new DictionaryToCsvConverter()
                .WithColumnDelimiter(COLUMN_SEPARATOR)
                .WithEmptyValues()
                .WithEscapingValues();

            _searchExpressionConverter = new InvariantAnnotationSearchExpressionContext(context, dialogService);
        }

        public void StartListening(IAnnotationFilters annotationFilterLoaderCallback)
        {
            // Must be set before OnSettingValueChanged runs, because that method always calls the
            // callback.
            _callback = annotationFilterLoaderCallback;

            var settingsProvider = _context.GetSettingsProvider();
            var settingValue = settingsProvider.GetSettingValue(_settingsKey);
            // Applies the current value before subscribing, so the callback receives a list even
            // if the setting never changes.
            OnSettingValueChanged(settingValue);
            settingsProvider.Subscribe(_settingsKey, this);
        }

        private void OnSettingValueChanged(ISettingValue settingValue)
        {
            // A null setting value passes null to ParseCsvSync through the null-conditional call.
            var commonDictionary = _fromCsvConverter.ParseCsvSync(settingValue?.JoinCommonOnly(Environment.NewLine));
            // A new list is built on each change rather than the previous one being modified.
            _commonFilterItems = new List<IAnnotationFilterItem>();
            foreach (var item in commonDictionary)
            {
                _commonFilterItems.Add(new AnnotationCommonFilterItem
                {
                    Caption = item.Key, SearchString = item.Value.TrimEnd()
                });
            }

            _callback.FilterLoaded(_commonFilterItems);
        }

        public void Notify(string key, ISettingValue settingValue)
        {
            // Notifications for other setting keys are ignored.
            if (key != _settingsKey)
                return;

            OnSettingValueChanged(settingValue);
        }
    }
}
