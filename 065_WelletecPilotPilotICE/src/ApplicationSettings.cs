/*
 * Holds the client's application settings as properties, each tagged with SerializableSetting. The
 * tag gives the store kind (Roaming, Machine or User) and a version, so a settings serializer can
 * find the properties by attribute and save and restore them. The constructor sets the only
 * non-default starting values: a fresh ConnectionParams and notifications switched on. UniqueName
 * names the group, and FillDefaultValues adds nothing to the defaults dictionary.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Themes;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.PilotICE
{
    public class ApplicationSettings : IApplicationSettings, ISupportSettingsSerialization
    {
        [SerializableSetting(StoreKind.Roaming, false, 0, Version = 2)]
        public string Language { get; set; }

        [SerializableSetting(StoreKind.Roaming, false, 0, Version = 1)]
        public string AutoimportDirectory { get; set; }

        [SerializableSetting(StoreKind.Machine, false, 0, Version = 1)]
        public ConnectionParams ConnectionSettings { get; set; }

        [SerializableSetting(StoreKind.Machine, false, 0, Version = 2)]
        public bool ShowNotifications { get; set; }

        [SerializableSetting(StoreKind.User, false, 0, Version = 1)]
        public ThemeNames Theme { get; set; }

        [SerializableSetting(StoreKind.User, false, 0, Version = 1)]
        public KeyGestureSchemeNames KeySchemeForSendMessage { get; set; }

        [SerializableSetting(StoreKind.User, false, 0, Version = 1)]
        public bool DisplayStampsByDefault { get; set; }

        [SerializableSetting(StoreKind.User, false, 0, Version = 1)]
        public string PrinterOutputFolder { get; set; }

        [SerializableSetting(StoreKind.User, false, 0, Version = 1)]
        public string PilotPdfPrinterName { get; set; }

        [SerializableSetting(StoreKind.User, false, 0, Version = 1)]
        public bool NeedCheckCacheSize { get; set; }

        [SerializableSetting(StoreKind.User, false, 0, Version = 1)]
        public int CacheMaxSize { get; set; }

        [SerializableSetting(StoreKind.User, false, 0, Version = 1)]
        public int CheckInterval { get; set; }

        [SerializableSetting(StoreKind.User, false, 0, Version = 1)]
        public DateTime LastDateCacheCheck { get; set; }

        [SerializableSetting(StoreKind.User, false, 0, Version = 1)]
        public bool CompressTraffic { get; set; }

        [SerializableSetting(StoreKind.Roaming, false, 0, Version = 1)]
        public bool OpenDocumentInExternalSoftwareOnDblClick { get; set; }

        /// <summary>
        /// These are the values an instance holds until something assigns others. Without the first
        /// line, ConnectionSettings would start as null, unlike every other reference-typed setting
        /// here that has a value set.
        /// </summary>
        public ApplicationSettings()
        {
            ConnectionSettings = new ConnectionParams();
            ShowNotifications = true;
        }

        /// <summary>
        /// Implemented explicitly, so the name is reachable only through
        /// ISupportSettingsSerialization and not as a public member of the class.
        /// </summary>
        string ISupportSettingsSerialization.UniqueName
        {
            get { return "Application Settings"; }
        }

        /// <summary>
        /// The empty body adds no entries to the dictionary. Any default this class has comes from
        /// the constructor or from the property type's default value.
        /// </summary>
        void ISupportSettingsSerialization.FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }
    }
}
