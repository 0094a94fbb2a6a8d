/*
 * Holds the viewer's persisted preferences and exposes them to the settings serializer through
 * ISupportSettingsSerialization under the unique name "Application Settings". Each property
 * carries a SerializableSetting attribute naming its store: ProxyParams is tagged Global, and
 * every other property is tagged User with Version 1.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Themes;

namespace Welletec.Pilot.XpsViewer
{
    public class ApplicationSettings : ISupportSettingsSerialization
    {
        public ApplicationSettings()
        {
            // A new instance starts with a non-null ProxyParams. The other properties keep their
            // type defaults: null strings, false, and the zero value of ThemeNames.
            ProxyParams = new ProxyParams();
        }

        [SerializableSetting(StoreKind.User, Version = 1)]
        public string Language { get; set; }

        [SerializableSetting(StoreKind.User, Version = 1)]
        public string UserName { get; set; }

        [SerializableSetting(StoreKind.Global)]
        public ProxyParams ProxyParams { get; set; }

        [SerializableSetting(StoreKind.User, Version = 1)]
        public bool CheckBetaChannel { get; set; }

        [SerializableSetting(StoreKind.User, Version = 1)]
        public bool CheckUpdateonStartUp { get; set; }

        [SerializableSetting(StoreKind.User, Version = 1)]
        public ThemeNames Theme { get; set; }

        string ISupportSettingsSerialization.UniqueName => "Application Settings";

        void ISupportSettingsSerialization.FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            
        }

        bool ISupportSettingsSerialization.Convert(ref object value, int version)
        {
            return false;
        }
    }
}
