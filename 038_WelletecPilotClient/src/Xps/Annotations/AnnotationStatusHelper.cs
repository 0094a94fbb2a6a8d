/*
 * Supplies the list of annotation statuses. They come from an XML setting when it yields any, and
 * otherwise from the built-in defaults of DefaultAnnotationStatusHelper. The instance override
 * delegates to the static method, using the provider passed in at construction.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;
using Welletec.Pilot.XpsRender.Annotations.Chat;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Client.Xps.Annotations
{
    class AnnotationStatusHelper : DefaultAnnotationStatusHelper
    {
        private readonly ISettingsProvider _settingsProvider;

        internal AnnotationStatusHelper(ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        public static IList<AnnotationStatus> GetAnnotationStatuses(ISettingsProvider settingsProvider)
        {
            var xmlStatuses = settingsProvider.GetSettingValue(DefaultSettingsFeatures.AnnotationStatusesFeatureKey).FirstNotNull();
            var statuses = new List<AnnotationStatus>();
            // A plain base instance is used so that the base defaults are read instead of this
            // class's override.
            var defaultStatusesHelper = new DefaultAnnotationStatusHelper();

            if (!string.IsNullOrEmpty(xmlStatuses))
            {
                var statusesList = AnnotationsStatusList.GetFromXml(xmlStatuses);
                // A null parse result and an empty status list both fall through to the defaults
                // below.
                if (statusesList != null)
                {
                    statuses.AddRange(statusesList.Statuses);
                }                
            }

            if (!statuses.Any())
            {
                statuses.AddRange(defaultStatusesHelper.GetAnnotationStatuses());
            }
            return statuses;
        }

        public override IList<AnnotationStatus> GetAnnotationStatuses()
        {
            return GetAnnotationStatuses(_settingsProvider);
        }
    }
}
