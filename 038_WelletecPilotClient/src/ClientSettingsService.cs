/*
 * Client settings are kept in two stores. Autorun, the virtual file system kind and both cache
 * paths live in the registry through IRegistry. Traffic compression, notifications, double-click
 * behaviour and the cache-check values live in the application settings provider. The three
 * boolean setters that go through the provider save at once and then raise their change event, and
 * autorun raises its event only when the value actually changes. The cache-check properties only
 * change the in-memory settings, so they reach storage only when something calls
 * SaveApplicationSetting.
 */
using System;
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Fsp;

namespace Welletec.Pilot.Client
{
    internal class ClientSettingsService : IClientSettingsService
    {
        private readonly IApplicationSettingsProvider _settingProvider;

        public ClientSettingsService(IApplicationSettingsProvider settingProvider, IRegistry registry)
        {
            _settingProvider = settingProvider ?? throw new ArgumentNullException(nameof(settingProvider));
            _registry = registry ?? throw new ArgumentNullException(nameof(registry));
            // _registry must already be assigned here, because this call reads the registry; the
            // kind is captured once and stays fixed for the life of the instance.
            ActiveVirtualFileSystemKind = GetActiveVirtualFileSystemKind();
        }

        #region Autorun

        /// <summary>
        /// Backed by the Windows Run key rather than by the settings provider, so autorun reflects
        /// whatever the registry holds at the moment of reading.
        /// </summary>
        public bool IsAutoRun
        {
            get { return GetIsAutorun(); }
            set { SetIsAutorun(value); }
        }

        /// <summary>
        /// Each change event is stored in a weak, thread-safe handler list instead of a normal
        /// delegate field, and the custom add/remove accessors route subscriptions to it.
        /// </summary>
        private readonly FastSmartWeakEventThreadSafe<EventHandler<EventArgs>> _isAutorunChangedEvent = new FastSmartWeakEventThreadSafe<EventHandler<EventArgs>>();

        public event EventHandler<EventArgs> IsAutorunChanged
        {
            add { _isAutorunChangedEvent.Add(value); }
            remove { _isAutorunChangedEvent.Remove(value); }
        }

        #endregion

        #region ShowNotifications

        public bool ShowNotifications
        {
            get { return GetShowNotifications(); }
            set { SetShowNotifications(value); }
        }

        private readonly FastSmartWeakEventThreadSafe<EventHandler<EventArgs>> _showNotificationsChangedEvent = new FastSmartWeakEventThreadSafe<EventHandler<EventArgs>>();

        public event EventHandler<EventArgs> ShowNotificationsChanged
        {
            add { _showNotificationsChangedEvent.Add(value); }
            remove { _showNotificationsChangedEvent.Remove(value); }
        }

        #endregion

        #region CompressTraffic

        public bool CompressTraffic
        {
            get { return GetCompressTraffic(); }
            set { SetCompressTraffic(value); }
        }

        private readonly FastSmartWeakEventThreadSafe<EventHandler<EventArgs>> _compressTrafficChangedEvent = new FastSmartWeakEventThreadSafe<EventHandler<EventArgs>>();

        public event EventHandler<EventArgs> CompressTrafficChanged
        {
            add { _compressTrafficChangedEvent.Add(value); }
            remove { _compressTrafficChangedEvent.Remove(value); }
        }

        #endregion

        #region CheckCacheSize

        /// <summary>
        /// The four cache-check properties write only to the in-memory settings object; unlike the
        /// boolean toggles they neither save nor raise an event.
        /// </summary>
        public bool NeedCheckCacheSize
        {
            get { return _settingProvider.Settings.NeedCheckCacheSize; }
            set { _settingProvider.Settings.NeedCheckCacheSize = value;}
        }

        public int CheckInterval
        {
            get { return _settingProvider.Settings.CheckInterval; }
            set { _settingProvider.Settings.CheckInterval = value;}
        }

        public DateTime LastDateCacheCheck
        {
            get { return _settingProvider.Settings.LastDateCacheCheck; }
            set { _settingProvider.Settings.LastDateCacheCheck = value;}
        }

        public int CacheMaxSize
        {
            get { return _settingProvider.Settings.CacheMaxSize; }
            set { _settingProvider.Settings.CacheMaxSize = value;}
        }

        #endregion

        /// <summary>
        /// Reads the registry on every get and falls back to the kind chosen at construction when
        /// nothing valid is stored. The setter stores the enum name only: it leaves
        /// ActiveVirtualFileSystemKind unchanged and raises no event.
        /// </summary>
        public VirtualFileSystemKind VirtualFileSystemKind
        {
            get
            {
                var storedKind = GetStoredVirtualFileSystemKind();
                return storedKind ?? ActiveVirtualFileSystemKind;
            }
            set
            {
                _registry.SetValue(_productSection, VIRTUAL_FILE_SYSTEM_REG_NAME, value.ToString());
            }
        }

        public VirtualFileSystemKind ActiveVirtualFileSystemKind { get; }

        /// <summary>
        /// The current cache path sits in the "System" subkey under the product section, while the
        /// desired path sits directly in the product section under the value name "CachePath". Both
        /// getters return null when the value is missing or is not a string.
        /// </summary>
        public string GetCurrentCachePath()
        {
            var systemSection = _productSection + "\\" + SYSTEM_SECTION_REG_NAME;
            return _registry.GetValue(systemSection, CURRENT_CACHE_PATH_REG_NAME) as string;
        }

        public void SetCurrentCachePath(string path)
        {
            _registry.SetValue(_productSection + "\\" + SYSTEM_SECTION_REG_NAME, CURRENT_CACHE_PATH_REG_NAME, path);
        }

        public string GetDesiredCachePath()
        {
            return _registry.GetValue(_productSection, DESIRED_CACHE_PATH_REG_NAME) as string;
        }

        public void SetDesiredCachePath(string path)
        {
            _registry.SetValue(_productSection, DESIRED_CACHE_PATH_REG_NAME, path);
        }
        #region private members

        private const string CURRENT_CACHE_PATH_REG_NAME = "CurrentCachePath";
        private const string DESIRED_CACHE_PATH_REG_NAME = "CachePath";
        private const string SYSTEM_SECTION_REG_NAME = "System";
        private const string VIRTUAL_FILE_SYSTEM_REG_NAME = "VirtualFileSystem";

        private readonly IRegistry _registry;

        #endregion

        #region Show Document Settings

        public bool OpenDocumentInExternalSoftwareOnDblClick
        {
            get { return GetOpenDocumentInExternalSoftwareOnDblClick(); }
            set { SetOpenDocumentInExternalSoftwareOnDblClick(value); }
        }

        private readonly FastSmartWeakEventThreadSafe<EventHandler<EventArgs>> _openDocumentInExternalSoftwareOnDblClickEvent = new FastSmartWeakEventThreadSafe<EventHandler<EventArgs>>();

        public event EventHandler<EventArgs> OpenDocumentInExternalSoftwareOnDblClickChanged
        {
            add { _openDocumentInExternalSoftwareOnDblClickEvent.Add(value); }
            remove { _openDocumentInExternalSoftwareOnDblClickEvent.Remove(value); }
        }

        /// <summary>
        /// Persists every pending change in the settings provider, including the cache-check values
        /// set above.
        /// </summary>
        public void SaveApplicationSetting()
        {
            _settingProvider.SaveSettings();
        }

        #endregion

        /// <summary>
        /// Registry key path built from the product name; IRegistry receives it as a relative path.
        /// </summary>
        private readonly string _productSection = "SOFTWARE\\WELLETEC\\" + SpecialDirectoryProvider.ProductName;

        /// <summary>
        /// Parsing ignores case, and IsDefined rejects numeric strings that parse but match no
        /// member, such as "42". A missing value fails TryParse, so the result is null.
        /// </summary>
        private VirtualFileSystemKind? GetStoredVirtualFileSystemKind()
        {
            var storedValue = _registry.GetValue(_productSection, VIRTUAL_FILE_SYSTEM_REG_NAME) as string;
            if (Enum.TryParse<VirtualFileSystemKind>(storedValue, true, out var value) &&
                Enum.IsDefined(typeof(VirtualFileSystemKind), value))
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// Order of preference: a valid stored kind first, then Fsp when its installation is
        /// detected, and Pfm otherwise.
        /// </summary>
        private VirtualFileSystemKind GetActiveVirtualFileSystemKind()
        {
            var storedKind = GetStoredVirtualFileSystemKind();
            if (storedKind != null)
            {
                return storedKind.Value;
            }
            
            return FspInstallation.IsInstalled()
                ? VirtualFileSystemKind.Fsp
                : VirtualFileSystemKind.Pfm;
        }

        private bool GetIsAutorun()
        {
            // Autorun counts as on only when the Run value for the product name holds a non-empty
            // string, so an empty value means off.
            return !string.IsNullOrEmpty(_registry.GetValue("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", SpecialDirectoryProvider.ProductName) as string);
        }

        private void SetIsAutorun(bool value)
        {
            // Returning early when nothing changes keeps redundant registry writes and change
            // events from happening.
            if (value == IsAutoRun)
                return;
            // Turning autorun off writes an empty string instead of deleting the value, and
            // GetIsAutorun reads that empty string as off.
            var pathToExe = string.Empty;
            if (value)
                pathToExe = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName + " -tray");
            _registry.SetValue("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run",SpecialDirectoryProvider.ProductName, pathToExe);
            _isAutorunChangedEvent.Raise(this, EventArgs.Empty);
            
        }

        private bool GetCompressTraffic()
        {
            return _settingProvider.Settings.CompressTraffic;
        }

        private void SetCompressTraffic(bool value)
        {
            _settingProvider.Settings.CompressTraffic = value;
            // The value is saved before the event fires, so handlers that reload settings already
            // see the new value.
            _settingProvider.SaveSettings();
            _compressTrafficChangedEvent.Raise(this, EventArgs.Empty);
        }

        private bool GetShowNotifications()
        {
            return _settingProvider.Settings.ShowNotifications;
        }

        private void SetShowNotifications(bool value)
        {
            _settingProvider.Settings.ShowNotifications = value;
            _settingProvider.SaveSettings();
            _showNotificationsChangedEvent.Raise(this, EventArgs.Empty);
        }

        private bool GetOpenDocumentInExternalSoftwareOnDblClick()
        {
            return _settingProvider.Settings.OpenDocumentInExternalSoftwareOnDblClick;
        }

        private void SetOpenDocumentInExternalSoftwareOnDblClick(bool value)
        {
            _settingProvider.Settings.OpenDocumentInExternalSoftwareOnDblClick = value;
            _settingProvider.SaveSettings();
            _openDocumentInExternalSoftwareOnDblClickEvent.Raise(this, EventArgs.Empty);
        }
    }
}
