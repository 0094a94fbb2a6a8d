using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.MyAdmin.PilotUpdate;
using Welletec.Pilot.Themes;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// MyAdmin's own settings (IApplicationSettingsProvider), kept per user through
    /// ISupportSettingsSerialization: language, theme and the update server's parameters.
    /// </summary>
    public class ApplicationSettings : ISupportSettingsSerialization
    {
        public ApplicationSettings()
        {
            // Created here so UpdateServerSettings is never null before stored settings are loaded.
            UpdateServerSettings = new UpdateServerParams();
        }

        [SerializableSetting(StoreKind.User, Version = 1)]
        public string Language { get; set; }

        [SerializableSetting(StoreKind.User, Version = 1)]
        public ThemeNames Theme { get; set; }

        [SerializableSetting(StoreKind.User, Version = 1)]
        public UpdateServerParams UpdateServerSettings { get; set; }

        string ISupportSettingsSerialization.UniqueName => "MyAdmin Application Settings";

        void ISupportSettingsSerialization.FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            defaultValuesByName[nameof(UpdateServerSettings)] = new UpdateServerParams();
        }

        bool ISupportSettingsSerialization.Convert(ref object value, int version)
        {
            return false;
        }
    }
}
