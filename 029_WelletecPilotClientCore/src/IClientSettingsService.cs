/*
 * Reads and writes client preferences. Four toggles are each paired with a change event. Cache
 * checking has its own options, and current and desired cache paths are stored apart. A single
 * call persists the application settings.
 */
using System;

namespace Welletec.Pilot.ClientCore
{
    public interface IClientSettingsService
    {
        event EventHandler<EventArgs> IsAutorunChanged;
        event EventHandler<EventArgs> ShowNotificationsChanged;
        event EventHandler<EventArgs> CompressTrafficChanged;
        event EventHandler<EventArgs> OpenDocumentInExternalSoftwareOnDblClickChanged;

        bool IsAutoRun { get; set; }
        bool ShowNotifications { get; set; }
        bool CompressTraffic { get; set; }
        bool OpenDocumentInExternalSoftwareOnDblClick { get; set; }

        // cache settings
        bool NeedCheckCacheSize { get; set; }
        int CacheMaxSize { get; set; }
        int CheckInterval { get; set; }
        DateTime LastDateCacheCheck { get; set; }

        string GetCurrentCachePath();
        void SetCurrentCachePath(string path);

        /// <summary>
        /// The desired path has its own getter and setter, so it can be recorded without changing
        /// the current path.
        /// </summary>
        string GetDesiredCachePath();
        void SetDesiredCachePath(string path);

        void SaveApplicationSetting();
    }
}
