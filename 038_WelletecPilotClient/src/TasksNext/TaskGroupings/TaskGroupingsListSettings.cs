/*
 * Keeps the common and personal grouping lists in step with one settings key. It reads the key's
 * value at construction and subscribes for later changes. On each value it parses both parts from
 * JSON into fresh grouping items and then asks the controller to refresh its views. The lists are
 * replaced rather than edited, so a caller still holding an old enumerable keeps the old items.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.SettingsEditors.CommonTaskGroupings;
using Welletec.Pilot.ProjectionsRepository;
using Newtonsoft.Json;

namespace Welletec.Pilot.Client.TasksNext.TaskGroupings
{
    public class TaskGroupingsListSettings :
        ITaskGroupingsListSettings,
        ISettingsListener
    {
        private readonly ITaskGroupingsController _taskGroupingsController;
        private readonly ISettingsProvider _settingsProvider;
        private readonly string _settingsKey;

        private ISettingValue _currentSettings;
        private List<NextTaskGroupingItem> _commonGroupingItems = new List<NextTaskGroupingItem>();
        private List<NextTaskGroupingItem> _personalGroupingItems = new List<NextTaskGroupingItem>();
        
        public TaskGroupingsListSettings(ITaskGroupingsController taskGroupingsController, ISettingsProvider settingsProvider, string settingsKey)
        {
            _taskGroupingsController = taskGroupingsController;
            _settingsProvider = settingsProvider;
            _settingsKey = settingsKey;

            // The first read runs before subscribing and already calls back into the controller,
            // which may still be inside its own constructor.
            var settingValue = settingsProvider.GetSettingValue(_settingsKey);
            OnSettingValueChanged(settingValue);

            settingsProvider.Subscribe(_settingsKey, this);
        }

        public IEnumerable<INextTaskGroupingItem> PersonalGroupings => _personalGroupingItems;
        public IEnumerable<INextTaskGroupingItem> CommonGroupings => _commonGroupingItems;

        public void Notify(string key, ISettingValue settingValue)
        {
            // The provider may report other keys to this listener; those are ignored.
            if (key != _settingsKey)
                return;

            OnSettingValueChanged(settingValue);
        }

        private void OnSettingValueChanged(ISettingValue settingValue)
        {
            _currentSettings = settingValue;
            // Only the first non-null common entry is used: for Common of [null, A], A is parsed.
            // A null setting value gives null here and leads to an empty list.
            var common = _currentSettings?.Common.FirstOrDefault(setting => setting != null);
            var personal = _currentSettings?.Personal;

            // Missing or empty text yields an empty list. Otherwise the text must be a JSON array
            // of TaskGrouping objects.
            var commonGroupings = !string.IsNullOrEmpty(common) 
                ? JsonConvert.DeserializeObject<List<TaskGrouping>>(common) 
                : new List<TaskGrouping>();

            var personalGroupings = !string.IsNullOrEmpty(personal) 
                ? JsonConvert.DeserializeObject<List<TaskGrouping>>(personal) 
                : new List<TaskGrouping>();

            _commonGroupingItems = commonGroupings
                .Select(x => NextTaskGroupingItem.FromGrouping(x))
                .ToList();

            _personalGroupingItems = personalGroupings
                .Select(x => NextTaskGroupingItem.FromGrouping(x))
                .ToList();

            // Runs only after both lists are replaced, so the controller reads the new items when
            // it refreshes. The null-conditional allows a list settings object without a
            // controller.
            _taskGroupingsController?.InvalidateGroupings();
        }
    }
}
