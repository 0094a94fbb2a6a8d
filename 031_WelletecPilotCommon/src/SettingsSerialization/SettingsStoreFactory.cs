using System;
using System.Collections.Concurrent;
using System.IO;
using Welletec.Pilot.BimViewer.Tools.SettingsSerialization;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// The folder a setting's store kind and user scope keep it in, under the program's name:
    /// the user's roaming application data (Roaming, User, UserSettings, UserData and the default
    /// kind, Application, Settings), the local cache folder given, else the user's local application
    /// data (Local, LocalOnly, Server, Database), the computer's common application data (Global, Machine, System, All); each in
    /// its "Settings" folder. A user-specific setting goes in a subfolder named after the current
    /// Pilot user. Each value is a name.xml file of its store (BimViewer's SettingsStore).
    /// </summary>
    public class SettingsStoreFactory
    {
        private const string VENDOR_FOLDER = "WELLETEC";
        private const string SETTINGS_FOLDER = "Settings";

        private readonly IUserNameProvider _userNameProvider;
        private readonly string _localCachePath;
        private readonly ConcurrentDictionary<string, SettingsStore> _stores = new ConcurrentDictionary<string, SettingsStore>(StringComparer.OrdinalIgnoreCase);

        public SettingsStoreFactory(IUserNameProvider userNameProvider, string localCachePath = null)
        {
            _userNameProvider = userNameProvider;
            _localCachePath = localCachePath;
        }

        /// <summary>
        /// One store a folder, so settings of several kinds kept in the same folder are one group.
        /// The user name is read on each call: it changes when another user connects.
        /// </summary>
        public SettingsStore GetStore(StoreKind kind, bool isUserSpecific, string productName)
        {
            var folder = Path.Combine(GetRootFolder(kind, productName), SETTINGS_FOLDER);
            var userName = _userNameProvider?.UserName;
            if (isUserSpecific && !string.IsNullOrEmpty(userName))
                folder = Path.Combine(folder, userName.ReplaceInvalidPathCharacters('_'));
            return _stores.GetOrAdd(folder, f => new SettingsStore(f));
        }

        private string GetRootFolder(StoreKind kind, string productName)
        {
            switch (kind)
            {
                case StoreKind.Local:
                case StoreKind.LocalOnly:
                case StoreKind.Server:
                case StoreKind.Database:
                    return string.IsNullOrEmpty(_localCachePath)
                        ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), VENDOR_FOLDER, productName)
                        : _localCachePath;
                case StoreKind.Global:
                case StoreKind.Machine:
                case StoreKind.System:
                case StoreKind.All:
                    return Path.Combine(SpecialDirectoryProvider.CommonApplicationDataWelletec, productName);
                default:
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), VENDOR_FOLDER, productName);
            }
        }
    }
}
