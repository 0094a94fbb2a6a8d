/*
 * Holds the client's user and roaming preferences as plain properties, each tagged with a storage
 * kind and, for most, a version number used by settings serialization. Upload and download chunk
 * sizes are stored as two separate integers and exposed together through TransportSettings.
 * Defaults come from two places: the constructor sets connection parameters and notifications, and
 * FillDefaultValues sets chunk sizes. Convert hands stored connection parameters and their stored
 * version to a converter.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Core;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Themes;

namespace Welletec.Pilot.Pilot
{
    public class ApplicationSettings : Welletec.Pilot.Client.IApplicationSettings, ISupportSettingsSerialization
    {
        [SerializableSetting(StoreKind.User, Version = 2)]
        public string Language { get; set; }

        [SerializableSetting(StoreKind.User, Version = 1)]
        public KeyGestureSchemeNames KeySchemeForSendMessage { get; set; }
        [SerializableSetting(StoreKind.User, Version = 1)]
        public Themes.ThemeNames Theme { get; set; }
        [SerializableSetting(StoreKind.User, Version = 1)]
        public bool NeedCheckCacheSize { get; set; }
        [SerializableSetting(StoreKind.User, Version = 1)]
        public int CacheMaxSize { get; set; }
        [SerializableSetting(StoreKind.User, Version = 1)]
        public int CheckInterval { get; set; }
        [SerializableSetting(StoreKind.User, Version = 1)]
        public DateTime LastDateCacheCheck { get; set; }
        [SerializableSetting(StoreKind.User, Version = 1)]
        public string AutoimportDirectory { get; set; }
        [SerializableSetting(StoreKind.User, Version = 1)]
        public string PrinterOutputFolder { get; set; }
        [SerializableSetting(StoreKind.User, Version = 1)]
        public string PilotPdfPrinterName { get; set; }
        [SerializableSetting(StoreKind.User)]
        public int UploadChunkSize { get; set; }
        [SerializableSetting(StoreKind.User)]
        public int DownloadChunkSize { get; set; }

        /// <summary>
        /// This property is not a stored setting itself but a view over UploadChunkSize and
        /// DownloadChunkSize. Each get builds a new TransportSettings, so changing the returned
        /// object leaves these settings unchanged; to change them, assign an object back through
        /// the setter.
        /// </summary>
        public ITransportSettings TransportSettings
        {
            get { return new TransportSettings { DownloadChunkSize = DownloadChunkSize, UploadChunkSize = UploadChunkSize }; }
            set
            {
                UploadChunkSize = value.UploadChunkSize;
                DownloadChunkSize = value.DownloadChunkSize;
            }
        }

        [SerializableSetting(StoreKind.Roaming, Version = 3)]
        public ConnectionParams ConnectionSettings { get; set; }
        [SerializableSetting(StoreKind.User)]
        public Tokens Tokens { get; set; }
        [SerializableSetting(StoreKind.Roaming, Version = 2)]
        public bool ShowNotifications { get; set; }

        [SerializableSetting(StoreKind.User)]
        public bool CompressTraffic { get; set; }

        [SerializableSetting(StoreKind.Roaming)]
        public bool OpenDocumentInExternalSoftwareOnDblClick { get; set; }

        [SerializableSetting(StoreKind.User)]
        public bool DisplayStampsByDefault { get; set; }

        public ApplicationSettings()
        {
            // Created here so that ConnectionSettings is non-null from construction on, and
            // notifications start switched on.
            ConnectionSettings = new ConnectionParams();

            ShowNotifications = true;
        }

        string ISupportSettingsSerialization.UniqueName
        {
            get { return "Application Settings"; }
        }

        void ISupportSettingsSerialization.FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // 512 * 1024 = 524288 bytes, i.e. 512 KiB per chunk. The keys are property names and
            // must match them exactly.
            defaultValuesByName["UploadChunkSize"] = 512 * 1024;
            defaultValuesByName["DownloadChunkSize"] = 512 * 1024;
        }

        /// <summary>
        /// Only ConnectionParams values are handled. The converter gets the instance and the stored
        /// version; on true, value is set to that same instance and true is returned. Any other
        /// type, a null value or a false converter result returns false and leaves value untouched.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            var connectionParams = value as ConnectionParams;
            if (connectionParams != null)
            {
                if (ConnectionParamsConverter.Convert(connectionParams, version))
                {
                    value = connectionParams;
                    return true;
                }
            }
            return false;
        }

    }
}
