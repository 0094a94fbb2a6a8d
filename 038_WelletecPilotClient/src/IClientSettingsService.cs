using System;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Contract for the client's autorun and notification settings; each property is paired with a
    /// change event, so subscribers should be notified whenever the matching property changes.
    /// </summary>
    public interface IClientSettingsService
    {
        /// <summary>
        ///     Происходит, когда меняется параметр автозапуска
        /// </summary>
        event EventHandler<EventArgs> IsAutorunChanged;

        /// <summary>
        ///     Происходит, когда меняется параметр отображения нотификаций
        /// </summary>
        event EventHandler<EventArgs> ShowNotificationsChanged;

        event EventHandler<EventArgs> CompressTrafficChanged;

        event EventHandler<EventArgs> OpenDocumentInExternalSoftwareOnDblClickChanged;

        /// <summary>
        ///     Параметр автозапуска приложения
        /// </summary>
        bool IsAutoRun { get; set; }

        /// <summary>
        ///     Параметр отображения сообщений клиента
        /// </summary>
        bool ShowNotifications { get; set; }

        bool CompressTraffic { get; set; }

        bool OpenDocumentInExternalSoftwareOnDblClick { get; set; }

        VirtualFileSystemKind VirtualFileSystemKind { get; set; }

        VirtualFileSystemKind ActiveVirtualFileSystemKind { get; }

        /// <summary>
        /// The folder of the local cache in use.
        /// </summary>
        string GetCurrentCachePath();

        bool NeedCheckCacheSize { get; set; }

        int CheckInterval { get; set; }

        int CacheMaxSize { get; set; }

        string GetDesiredCachePath();

        void SetDesiredCachePath(string path);

        /// <summary>
        /// Writes the cache-check settings to the application settings store.
        /// </summary>
        void SaveApplicationSetting();
    }
}
