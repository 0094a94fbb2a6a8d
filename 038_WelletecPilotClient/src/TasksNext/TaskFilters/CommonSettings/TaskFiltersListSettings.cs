using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.TasksNext.TaskFilters.CommonSettings
{
    /// <summary>
    /// Keeps the task filters of one setting as name to expression pairs, the common ones (set by
    /// the administrator) apart from the user's personal ones, each parsed from '|'-separated
    /// rows, and tells the controller to rebuild whenever that setting changes.
    /// </summary>
    public class TaskFiltersListSettings : ISettingsListener
    {
        private readonly ITaskFilterController _controller;
        private readonly string _settingsKey;
        private readonly ICsvToDictionaryConverter _fromCsvConverter;
        private Dictionary<string, string> _commonFilters = new Dictionary<string, string>();
        private Dictionary<string, string> _personalFilters = new Dictionary<string, string>();

        private const char COLUMN_SEPARATOR = '|';

        public TaskFiltersListSettings(ITaskFilterController controller, ISettingsProvider settingsProvider, string settingsKey)
        {
            _controller = controller;
            _settingsKey = settingsKey;
            _fromCsvConverter = new CsvToDictionaryConverter().WithColumnDelimiter(COLUMN_SEPARATOR);

            OnSettingValueChanged(settingsProvider.GetSettingValue(_settingsKey));

            // Without a controller (a one-off read) nobody is told of later changes.
            if (_controller != null)
                settingsProvider.Subscribe(_settingsKey, this);
        }

        public IEnumerable<string> CommonFiltersNames => _commonFilters.Keys;

        public IEnumerable<string> PersonalFiltersNames => _personalFilters.Keys;

        public string TryGetCommonFilterValue(string name)
        {
            return _commonFilters.TryGetValue(name, out var value) ? value : string.Empty;
        }

        public string TryGetPersonalFilterValue(string name)
        {
            return _personalFilters.TryGetValue(name, out var value) ? value : string.Empty;
        }

        public void Notify(string key, ISettingValue settingValue)
        {
            if (key != _settingsKey)
                return;
            OnSettingValueChanged(settingValue);
        }

        private void OnSettingValueChanged(ISettingValue settingValue)
        {
            _commonFilters = _fromCsvConverter.ParseCsvSync(settingValue?.JoinCommonOnly(Environment.NewLine));
            _personalFilters = _fromCsvConverter.ParseCsvSync(settingValue?.Personal);

            _controller?.InvalidateFilters();
        }
    }
}
