/*
 * Filter configuration view model backed by an injected setting value provider. The constructor
 * reads the provider's current value and passes it to the inherited ParseCurrentSettings, and
 * SaveSettingsCore writes each saved value straight back to the same provider.
 */
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters.FilterSettings
{
    internal class CommonFilterConfigurationViewModel : FilterConfigurationViewModel
    {
        #region Fields

        private readonly ISettingValueProvider _settingValueProvider;

        #endregion

        #region ctor

        public CommonFilterConfigurationViewModel(IObjectsRepository repository,
            ISettingValueProvider settingValueProvider,
            ISearchService searchService) : base(repository, searchService)
        {
            _settingValueProvider = settingValueProvider;
            // The provider field must be assigned before this call, because the stored value is
            // read through it here.
            ParseCurrentSettings(_settingValueProvider.GetValue());
        }

        #endregion

        protected override void SaveSettingsCore(string settingValue)
        {
            // Writes at once, unlike the personal variant, which holds the value until its
            // SaveCommand runs.
            _settingValueProvider.SetValue(settingValue);
        }
    }
}
