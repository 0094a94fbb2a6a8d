/*
 * Settings contracts. IApplicationSettings holds language, connection and token data, notification
 * flag, cache-size checking values and transport settings. IApplicationSettingsProvider hands out
 * that settings object and exposes a separate SaveSettings call, along with the drive label and
 * product name.
 */
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Core;
using Welletec.Pilot.ThreeDStorageLinux.Stubs;
using System;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs
{
    public interface IApplicationSettings
    {
        string Language { get; set; }
        ConnectionParams ConnectionSettings { get; set; }
        Tokens Tokens { get; set; }
        bool ShowNotifications { get; set; }
        bool NeedCheckCacheSize { get; set; }
        Int32 CacheMaxSize { get; set; }
        Int32 CheckInterval { get; set; }
        DateTime LastDateCacheCheck { get; set; }
        ITransportSettings TransportSettings { get; set; }
    }

    public interface IApplicationSettingsProvider
    {
        IApplicationSettings Settings { get; }
        /// <summary>
        /// SaveSettings takes no arguments, so it acts on whatever state the provider holds.
        /// </summary>
        void SaveSettings();
        string DriveLabel { get; }
        string ProductName { get; }
    }
}
