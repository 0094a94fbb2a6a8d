/*
 * Filter configuration view model for per-user settings. The constructor parses the stored
 * personal value under the feature's settings key. The base save path only records the new value
 * in memory through SaveSettingsCore, and SaveCommand later writes that value to personal settings
 * and closes the view with a true result. The class also takes part in settings serialization,
 * persisting the view size with a 600 by 400 default.
 */
using Welletec.Pilot.BimViewer.Tools.SettingsSerialization;
using Welletec.Pilot.SDK;
using Welletec.Prism.Commands;
using System.Collections.Generic;
using System.Windows.Input;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters.FilterSettings
{
    internal class PersonalFilterConfigurationViewModel : FilterConfigurationViewModel, ISupportSettingsSerialization
    {
        #region Fields

        private readonly IPersonalSettings _personalSettings;

        /// <summary>
        /// Null until SaveSettingsCore runs; if nothing was saved it stays null and
        /// SaveCommandExecute skips the write but still closes the view.
        /// </summary>
        private string _newSettingsValue;

        #endregion

        #region ctor

        public PersonalFilterConfigurationViewModel(IObjectsRepository repository,
            IPersonalSettings personalSettings,
            ISearchService searchService) : base(repository, searchService)
        {
            _personalSettings = personalSettings;
            ParseCurrentSettings(_personalSettings.GetPersonalSettingValue(FiltersSettingsFeature.SettingsKey));
        }

        #endregion

        #region SaveCommand

        /// <summary>
        /// Each read of this property builds a new command instance.
        /// </summary>
        public ICommand SaveCommand => new DelegateCommand(SaveCommandExecute);

        protected override void SaveSettingsCore(string settingValue)
        {
            _newSettingsValue = settingValue;
        }

        private void SaveCommandExecute()
        {
            if (_newSettingsValue != null)
            {
                _personalSettings.ChangeSettingValue(FiltersSettingsFeature.SettingsKey, _newSettingsValue);
            }
            CloseView(true);
        }

        #endregion

        #region ISupportSettingsSerialization

        [SerializableSetting]
        public RectS ViewSeize { get; set; }

        public string UniqueName => nameof(PersonalFilterConfigurationViewModel);

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // Dictionary.Add throws on a duplicate key, so the dictionary passed in must not
            // already hold this name.
            defaultValuesByName.Add(nameof(ViewSeize), new RectS(0, 0, 600, 400));
        }

        #endregion
    }
}
