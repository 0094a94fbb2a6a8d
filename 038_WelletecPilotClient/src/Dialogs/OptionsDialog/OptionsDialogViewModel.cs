/*
 * View model for the general settings dialog. It holds editable copies of language, theme,
 * autoimport folder, autorun, notifications and cache drive, and writes them out only when Save
 * runs after at least one edit. Setters record an edit by calling OnDataChanged. InfoMessage asks
 * for a restart when the chosen language, theme or cache drive differs from what is applied. The
 * server-backed panels (extensions, common settings, cache cleaner) are built lazily once the
 * context and its repository are initialized. They are dropped when the connection goes offline,
 * and the view is told to re-read them through property change notifications.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.AutoImport;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.PilotStorage;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Client.Controls.ExtensionsExplorer;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings;
using Welletec.Pilot.Themes;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.VisualElements.Controls;
using IEventAggregator = Welletec.Pilot.SDK.IEventAggregator;
using IPilotStorage = Welletec.Pilot.VirtualFileSystem.IPilotStorage;
using ApplicationCultureInfo = Welletec.Pilot.Common.ApplicationCultureInfo;
using ConnectionStateEventArgs = Welletec.Pilot.Common.Connection.ConnectionStateEventArgs;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog
{
    public class OptionsDialogViewModel : PropertyChangedBase
    {
        private readonly IDialogService _dialogService;
        private readonly IUserFolderDocumentTracker _userFolderDocumentTracker;
        private readonly IApplicationSettingsProvider _settingsProvider;
        private readonly IClientSettingsService _clientSettingsService;
        private readonly IViewModelFactory _modelFactory;
        private readonly IEventAggregator _eventAggregator;
        private readonly IContextWrapper _wrapper;
        private readonly IConnectionListener _connectionListener;
        private readonly IClientConnectionInfoProvider _clientConnectionInfo;
        private readonly IExtensionsService _extensionsService;
        private readonly IPilotStorage _pilotStorage;
        private IEnumerable<CultureInfo> _supportedCultures;
        private CultureInfo _selectedCulture;
        private string _autoimportDirectory;
        private readonly DelegateCommand _selectAutoimportDirectoryCommand;
        private readonly DelegateCommand _saveCommand;
        private bool _isAutorun;
        private bool _showNotifications;
        private ExtensionsExplorerViewModel _extensionsExplorerViewModel;
        private CommonSettingsManagementViewModel _commonSettingsManagementViewModel;
        /// <summary>
        /// Dirty flag set by OnDataChanged and cleared at the end of the constructor; Save does
        /// nothing while it is false.
        /// </summary>
        private bool _isDataChanged;
        private LocalCacheCleanerViewModel _localCacheCleanerViewModel;
        private List<DriveInfoEx> _drives;
        /// <summary>
        /// Drive picked in the dialog; it starts as the drive of the desired cache path, which can
        /// differ from the drive in use.
        /// </summary>
        private DriveInfoEx _cacheDrive;
        private ThemeNames _selectedTheme;

        public OptionsDialogViewModel(
            IDialogService dialogService,
            IUserFolderDocumentTracker userFolderDocumentTracker,
            IApplicationSettingsProvider settingsProvider,
            IClientSettingsService clientSettingsService,
            IViewModelFactory modelFactory,
            IEventAggregator eventAggregator,
            IContextWrapper wrapper,
            IConnectionListener connectionListener,
            IClientConnectionInfoProvider clientConnectionInfo,
            IExtensionsObserver extensionsService,
            IPilotStorage pilotStorage)
        {
            if (clientSettingsService == null)
            {
                throw new ArgumentNullException("clientSettingsService");
            }

            _dialogService = dialogService;
            _userFolderDocumentTracker = userFolderDocumentTracker;
            _settingsProvider = settingsProvider;
            _clientSettingsService = clientSettingsService;
            _modelFactory = modelFactory;
            _eventAggregator = eventAggregator;
            _wrapper = wrapper;
            _connectionListener = connectionListener;
            _clientConnectionInfo = clientConnectionInfo;
            _extensionsService = extensionsService;
            _pilotStorage = pilotStorage;

            _connectionListener.ConnectionStateChanged += OnConnectionStateChanged;

            clientSettingsService.IsAutorunChanged += IsAutorunChanged;
            _isAutorun = clientSettingsService.IsAutoRun;

            clientSettingsService.ShowNotificationsChanged += ShowNotificationsChanged;
            _showNotifications = clientSettingsService.ShowNotifications;

            Themes = new List<ThemeNames> { ThemeNames.Blue, ThemeNames.Black };

            // The save command must exist before SelectedTheme is set, because that setter calls
            // OnDataChanged, which raises CanExecuteChanged on this command.
            _saveCommand = new DelegateCommand(Save);
            SelectedTheme = _settingsProvider.Settings.Theme;

            _selectAutoimportDirectoryCommand = new DelegateCommand(SelectAutoImportDirectory);

            InitializeCultures();
            // The autoimport folder is loaded only when the tracker supports it; otherwise it
            // stays null.
            if (userFolderDocumentTracker.IsSupported)
            {
                SetAutoimportDirectoryCore(settingsProvider.Settings.AutoimportDirectory);
            }

            // Writes the resolved culture back at once, so an empty or unsupported saved language
            // is replaced by the fallback before any edit, and InfoMessage starts out without a
            // language change.
            settingsProvider.Settings.Language = SelectedCulture.Name;
            settingsProvider.SaveSettings();

            // Setting SelectedTheme and SupportedCultures above marked the data as changed;
            // clearing the flag keeps Save a no-op until the user edits something.
            _isDataChanged = false;
            // Starting from the desired drive rather than the current one means a pending cache
            // move already shows the restart message when the dialog opens.
            _cacheDrive = DesiredCacheDrive;
        }

        public Boolean IsAutorun
        {
            get { return _isAutorun; }
            set
            {
                _isAutorun = value;
                OnDataChanged();
            }
        }

        public Boolean ShowNotifications
        {
            get { return _showNotifications; }
            set
            {
                _showNotifications = value;
                OnDataChanged();
            }
        }

        public IEnumerable<CultureInfo> SupportedCultures
        {
            get { return _supportedCultures; }
            set
            {
                _supportedCultures = value; NotifyOfPropertyChange(() => SupportedCultures);
                OnDataChanged();
            }
        }

        public CultureInfo SelectedCulture
        {
            get { return _selectedCulture; }
            set
            {
                _selectedCulture = value;
                NotifyOfPropertyChange(() => SelectedCulture);
                NotifyOfPropertyChange(() => InfoMessage);
                OnDataChanged();
            }
        }

        public IEnumerable<ThemeNames> Themes { get; set; }

        public ThemeNames SelectedTheme
        {
            get { return _selectedTheme; }
            set
            {
                _selectedTheme = value;
                NotifyOfPropertyChange(() => SelectedTheme);
                NotifyOfPropertyChange(() => InfoMessage);
                OnDataChanged();
            }
        }

        public string InfoMessage
        {
            get
            {
                // A language counts as changed unless it equals the stored one, or nothing is
                // stored and it equals the default picked from the supported cultures; e.g. stored
                // en-US with de-DE selected asks for a restart.
                var cultureChanged = _selectedCulture.Name != _settingsProvider.Settings.Language &&
                                     !(_settingsProvider.Settings.Language == null &&
                                       _selectedCulture.Name==ApplicationCultureInfo.GetCurrentCultureFromSupported().Name);

                var themeChanged = _selectedTheme != _settingsProvider.Settings.Theme;
                // Compares the chosen drive with the drive in use, not with the desired one.
                var cacheChanged = !Equals(_cacheDrive, CurrentCacheDrive);
                return cultureChanged || cacheChanged || themeChanged ? LocalizationResources.RestartRequired : null;
            }
        }

        public bool IsAutoimportSupported
        {
            get { return _userFolderDocumentTracker.IsSupported; }
        }

        public string AutoimportDirectory
        {
            get { return _autoimportDirectory; }
            set
            {
                // Throws when the tracker does not support autoimport.
                if (!_userFolderDocumentTracker.IsSupported)
                    throw new NotSupportedException();

                // A folder without write access is refused with an error dialog; the previous
                // value and the dirty flag stay as they were.
                if (!PermissionsHelper.CheckWritePermissionOnDirectory(value))
                {
                    _dialogService.ShowServerError(string.Format(
                        LocalizationResources.AutoImportFolderNeedWriteAccessFormatString, value));
                    return;
                }

                SetAutoimportDirectoryCore(value);
                OnDataChanged();
            }
        }

        public string Title
        {
            get { return Welletec.Pilot.VisualElements.Properties.Resources.GeneralSettingsCaption; }
        }

        public ExtensionsExplorerViewModel ExtensionsExplorerViewModel
        {
            get
            {
                // Null until the context and its repository are initialized; the instance is then
                // built once and reused until going offline clears it.
                var repository = TryGetRepository();
                if (repository == null)
                    return null;

                return _extensionsExplorerViewModel ?? 
                       (_extensionsExplorerViewModel = new ExtensionsExplorerViewModel(_modelFactory, _eventAggregator, _dialogService, _wrapper, _connectionListener));
            }
        }

        public CommonSettingsManagementViewModel CommonSettingsManagementViewModel
        {
            get
            {
                var repository = TryGetRepository();
                if (repository == null)
                    return null;

                // Only an administrator gets this panel; it is null when no current person is
                // known.
                var person = repository.CurrentPerson();
                if (person == null)
                    return null;

                if (!person.IsAdmin)
                    return null;

                return _commonSettingsManagementViewModel ??
                       (_commonSettingsManagementViewModel = new CommonSettingsManagementViewModel(_dialogService, _wrapper, _extensionsService));
            }
        }

        public LocalCacheCleanerViewModel LocalCacheCleanerViewModel
        {
            get
            {
                var repository = TryGetRepository();
                if (repository == null)
                    return null;


                // Cached like the other panels; the file storage is fetched only when the instance
                // is first built.
                if (_localCacheCleanerViewModel!=null)
                    return _localCacheCleanerViewModel;

                var fileStorage = _wrapper.GetFileStorage();
                _localCacheCleanerViewModel = new LocalCacheCleanerViewModel(repository, fileStorage, _pilotStorage);
                return _localCacheCleanerViewModel;
            }
        }

        public List<DriveInfoEx> Drives
        {
            // Fixed NTFS drives, enumerated on first use and cached for the life of this view
            // model, so drives attached later do not appear.
            get { return _drives ?? (_drives = GetDrives().Where(x => x.DriveFormat == "NTFS" && x.DriveType==DriveType.Fixed && !x.DriveFormat.StartsWith("pfmfs.")).ToList()); }
        }

        public DriveInfoEx CacheDrive
        {
            get { return _cacheDrive; }
            set
            {
                _cacheDrive = value;
                NotifyOfPropertyChange(() => CacheDrive);
                NotifyOfPropertyChange(() => InfoMessage);
                OnDataChanged();
            }
        }

        public DriveInfoEx CurrentCacheDrive
        {
            get
            {
                // Matches the path root, e.g. D:\ for D:\PilotCache\x, against drive names without
                // regard to case; null when the path has no root or no listed drive matches.
                var cachePath = _clientSettingsService.GetCurrentCachePath();
                var cacheDrive = Path.GetPathRoot(cachePath);
                if (cacheDrive == null)
                {
                    return null;
                }

                return Drives.FirstOrDefault(x => string.Equals(x.Name, cacheDrive, StringComparison.InvariantCultureIgnoreCase));
            }
        }

        public DriveInfoEx DesiredCacheDrive
        {
            get
            {
                // Same lookup as CurrentCacheDrive, but on the desired cache path.
                var cachePath = _clientSettingsService.GetDesiredCachePath();
                var desiredCacheDrive = Path.GetPathRoot(cachePath);
                if (desiredCacheDrive == null)
                {
                    return null;
                }
                return Drives.FirstOrDefault(x => string.Equals(x.Name, desiredCacheDrive, StringComparison.InvariantCultureIgnoreCase));
            }
        }

        public ICommand SelectAutoimportDirectoryCommand
        {
            get { return _selectAutoimportDirectoryCommand; }
        }

        public ICommand SaveCommand
        {
            get { return _saveCommand; }
        }

        protected virtual IEnumerable<DriveInfoEx> GetDrives()
        {
            // Only fixed drives that report ready are wrapped, so Drives can read DriveFormat from
            // each; a subclass can override this to supply its own list.
            return DriveInfo.GetDrives().Where(x => x.DriveType == DriveType.Fixed && x.IsReady).Select(x => new DriveInfoEx(x));
        }

        private void SetAutoimportDirectoryCore(string value)
        {
            _autoimportDirectory = value;
            NotifyOfPropertyChange(() => AutoimportDirectory);
        }

        private void Save()
        {
            // Nothing is written unless a setter has called OnDataChanged since construction.
            if (!_isDataChanged)
                return;

            _settingsProvider.Settings.Theme = SelectedTheme;
            _settingsProvider.Settings.Language = SelectedCulture.Name;

            if (IsAutoimportSupported)
            {
                _settingsProvider.Settings.AutoimportDirectory = AutoimportDirectory;
                // The tracker is pointed at the new folder right away.
                _userFolderDocumentTracker.WatchPath = AutoimportDirectory;
            }

            _settingsProvider.SaveSettings();

            // Autorun and notification flags go to the client settings service rather than to the
            // settings file.
            _clientSettingsService.IsAutoRun = _isAutorun;
            _clientSettingsService.ShowNotifications = _showNotifications;

            // No cache change is requested when no drive is chosen, or when the chosen, current
            // and desired drives all agree; e.g. current C:, desired D: and chosen C: still writes
            // a desired path on C:.
            if (CacheDrive == null || (Equals(CacheDrive, CurrentCacheDrive) && Equals(CurrentCacheDrive, DesiredCacheDrive)))
            {
                return;
            }
            var path = BuildCacheDesiredPath(CacheDrive);
            _clientSettingsService.SetDesiredCachePath(path);

        }

        private string BuildCacheDesiredPath(DriveInfoEx drive)
        {
            // The drive that holds the default cache directory gets that directory itself; any
            // other drive gets a PilotCache folder with a product-name subfolder, e.g.
            // D:\PilotCache\<product name>.
            if (!string.Equals(drive.Name, Path.GetPathRoot(SpecialDirectoryProvider.DefaultLocalCacheDirectory), StringComparison.InvariantCultureIgnoreCase))
            {
                return Path.Combine(drive.Name, "PilotCache", SpecialDirectoryProvider.ProductName);
            }
            return SpecialDirectoryProvider.DefaultLocalCacheDirectory;
        }

        private void ShowNotificationsChanged(object sender, EventArgs e)
        {
            // Refreshes from the service without calling OnDataChanged, so a change made elsewhere
            // does not mark the dialog as edited; IsAutorunChanged does the same for autorun.
            _showNotifications = _clientSettingsService.ShowNotifications;
            NotifyOfPropertyChange(() => ShowNotifications);
        }

        private void IsAutorunChanged(object sender, EventArgs e)
        {
            _isAutorun = _clientSettingsService.IsAutoRun;
            NotifyOfPropertyChange(() => IsAutorun);
        }

        private void SelectAutoImportDirectory()
        {
            string directory;
            // Only a true dialog result is applied, and assigning through AutoimportDirectory
            // keeps the write-access check.
            if (_dialogService.ShowOpenDirectoryDialog(
                LocalizationResources.AutoimportOpenDirectoryDialogDescription, _autoimportDirectory, out directory) == true)
            {
                AutoimportDirectory = directory;
            }
        }

        private void InitializeCultures()
        {
            SupportedCultures = ApplicationCultureInfo.GetSupportedCultures();
            var savedLanguageName = _settingsProvider.Settings.Language;
            // The saved language is used only if it is non-empty and names a supported culture;
            // otherwise the current culture chosen from the supported list is used.
            var isValidSettings = !String.IsNullOrEmpty(savedLanguageName) && SupportedCultures.Any(x => x.Name == savedLanguageName);
            // Setting the field directly raises no change notification and sets no dirty flag for
            // this step.
            _selectedCulture = isValidSettings ? SupportedCultures.First(x => x.Name == savedLanguageName) : ApplicationCultureInfo.GetCurrentCultureFromSupported();
        }

        private void OnDataChanged()
        {
            _isDataChanged = true;
            // Lets the Save command re-query whether it can execute.
            _saveCommand.RaiseCanExecuteChanged();
        }

        private IProjectionsRepository TryGetRepository()
        {
            if (_wrapper == null)
                return null;

            // While the context or repository is not ready, this subscribes to its Initialized
            // event and returns null; the handler later re-notifies the panel properties so
            // bindings read them again.
            if (!_wrapper.IsInitialized)
            {
                _wrapper.Initialized += OnContextInitialized;
                return null;
            }

            var repository = _wrapper.GetRepository();
            if (_wrapper.GetRepository()==null)
                return null;

            if (!repository.IsInitialized)
            {
                repository.Initialized += OnRepositoryInitialized;
                return null;
            }

            return repository;
        }

        private void OnRepositoryInitialized(object sender, EventArgs e)
        {
            // Unsubscribes before notifying, so a later initialization does not call this handler
            // again.
            _wrapper.GetRepository().Initialized -= OnRepositoryInitialized;
            NotifyOfOnlineViewmodelsStateChanged();
        }

        private void OnContextInitialized(object sender, EventArgs e)
        {
            _wrapper.Initialized -= OnContextInitialized;
            NotifyOfOnlineViewmodelsStateChanged();
        }

        private void OnConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            // Going offline drops the cached panels so the next read builds fresh ones; every
            // state change re-notifies the three panel properties.
            if (_clientConnectionInfo.ClientConnectionState == ClientConnectionState.Offline)
            {
                _commonSettingsManagementViewModel = null;
                _extensionsExplorerViewModel = null;
                _localCacheCleanerViewModel = null;
            }
            NotifyOfOnlineViewmodelsStateChanged();
        }

        private void NotifyOfOnlineViewmodelsStateChanged()
        {
            NotifyOfPropertyChange(() => ExtensionsExplorerViewModel);
            NotifyOfPropertyChange(() => CommonSettingsManagementViewModel);
            NotifyOfPropertyChange(() => LocalCacheCleanerViewModel);
        }
    }
}
