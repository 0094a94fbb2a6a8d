/*
 * Holds the client options dialog's editable copy of the settings and writes it back on save. The
 * constructor fills the fields from the application settings provider and the client settings
 * service, and resolves the interface culture. It also subscribes to the service's change events,
 * so outside changes to autorun, notifications, traffic compression and double-click behaviour
 * overwrite the pending values. Each setter marks the data as changed through OnDataChanged, and
 * the setters that need a restart also refresh InfoMessage. Save runs only after such a mark. It
 * writes the provider's settings, persists them, and then pushes the service-backed values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welletec.Pilot.Client.AutoImport;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Themes;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using System.Windows.Input;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.AutoImport;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Themes;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.VirtualFileSystem;
using IEventAggregator = Welletec.Pilot.SDK.IEventAggregator;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog
{
    public class ClientOptionsViewModel : PropertyChangedBase
    {
        private readonly IDialogService _dialogService;
        private readonly IUserFolderDocumentTracker _userFolderDocumentTracker;
        private readonly IApplicationSettingsProvider _settingsProvider;
        private readonly IClientSettingsService _clientSettingsService;
        private readonly IConnectionListener _connectionListener;
        private readonly IClientConnectionInfoProvider _clientConnectionInfo;

        /// <summary>
        /// Filled only by InitializeCultures, from the application's supported culture list.
        /// </summary>
        private IEnumerable<CultureInfo> _supportedCultures;
        private CultureInfo _selectedCulture;
        private string _autoimportDirectory;
        private readonly DelegateCommand _selectAutoimportDirectoryCommand;
        private readonly DelegateCommand _saveCommand;
        private bool _isAutorun;
        private bool _showNotifications;
        private bool _compressTraffic;
        private bool _openDocumentInExternalSoftwareOnDblClick;
        private bool _displayStampsByDefault;
        private VirtualFileSystemKind _virtualFileSystemKind;
        /// <summary>
        /// Set by OnDataChanged and cleared only at the end of the constructor; Save is a no-op
        /// while it is false.
        /// </summary>
        private bool _isDataChanged;
        private ThemeNames _selectedTheme;
        /// <summary>
        /// Only EnterKey and CtrlEnterKey are ever written here by the setter; a loaded value of
        /// another kind reads as "not Enter" in UseEnterKeyGestureForSendMessage.
        /// </summary>
        private Welletec.Pilot.Themes.KeyGestureSchemeNames _keySchemeForSendMessage;
        private bool _isAdvancedModeActivated;

        public ClientOptionsViewModel(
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
            // Only this dependency is null-checked here; the others are dereferenced below without
            // a check.
            if (clientSettingsService == null)
                throw new ArgumentNullException(nameof(clientSettingsService));

            _dialogService = dialogService;
            _userFolderDocumentTracker = userFolderDocumentTracker;
            _settingsProvider = settingsProvider;
            _clientSettingsService = clientSettingsService;
            _connectionListener = connectionListener;
            _clientConnectionInfo = clientConnectionInfo;

            // Each subscription below is paired with reading the current value, so the dialog
            // starts from the service state and stays in step with later outside changes.
            clientSettingsService.IsAutorunChanged += IsAutorunChanged;
            _isAutorun = clientSettingsService.IsAutoRun;

            clientSettingsService.ShowNotificationsChanged += ShowNotificationsChanged;
            clientSettingsService.CompressTrafficChanged += CompressTrafficChanged;
            _showNotifications = clientSettingsService.ShowNotifications;
            _compressTraffic = clientSettingsService.CompressTraffic;

            clientSettingsService.OpenDocumentInExternalSoftwareOnDblClickChanged += OpenDocumentInExternalSoftwareOnDblClickChanged;
            _openDocumentInExternalSoftwareOnDblClick = clientSettingsService.OpenDocumentInExternalSoftwareOnDblClick;

            Themes = new List<ThemeNames> { ThemeNames.Light, ThemeNames.Classic };

            // Must be created before SelectedTheme is assigned, because that setter calls
            // OnDataChanged, which calls RaiseCanExecuteChanged on this command.
            _saveCommand = new DelegateCommand(Save);
            SelectedTheme = _settingsProvider.Settings.Theme;
            _selectAutoimportDirectoryCommand = new DelegateCommand(SelectAutoImportDirectory);

            // These go straight into the fields instead of the setters, so loading them neither
            // marks the data as changed nor raises notifications.
            _keySchemeForSendMessage = _settingsProvider.Settings.KeySchemeForSendMessage;
            _displayStampsByDefault = _settingsProvider.Settings.DisplayStampsByDefault;
            _virtualFileSystemKind = clientSettingsService.VirtualFileSystemKind;

            VirtualFileSystems = new List<VirtualFileSystemOption>
            {
                new VirtualFileSystemOption(VirtualFileSystemKind.Fsp, "WinFsp"),
                new VirtualFileSystemOption(VirtualFileSystemKind.Pfm, "PFM")
            };

            // Resolves _selectedCulture; SelectedCulture is read right after this, so the call has
            // to stay before the language write below.
            InitializeCultures();

            // The autoimport folder is only loaded when the tracker supports watching; otherwise
            // it stays null.
            if (userFolderDocumentTracker.IsSupported)
            {
                SetAutoimportDirectoryCore(settingsProvider.Settings.AutoimportDirectory);
            }

            // Persists the resolved culture name at once. For example, a saved name that is not
            // supported, or an empty one, is replaced by the current supported culture.
            settingsProvider.Settings.Language = SelectedCulture.Name;

            settingsProvider.SaveSettings();

            // Setters used during construction (SelectedTheme, SupportedCultures) have already
            // called OnDataChanged; this reset keeps a freshly opened dialog from counting as
            // edited.
            _isDataChanged = false;
        }

        public bool IsAutorun
        {
            get
            {
                return _isAutorun;
            }
            set
            {
                _isAutorun = value;
                OnDataChanged();
            }
        }

        public bool ShowNotifications
        {
            get
            {
                return _showNotifications;
            }
            set
            {
                _showNotifications = value;
                OnDataChanged();
            }
        }

        public bool CompressTraffic
        {
            get { return _compressTraffic; }
            set
            {
                _compressTraffic = value;
                // Compression is one of the settings InfoMessage treats as restart-requiring, so
                // the message is re-evaluated here.
                NotifyOfPropertyChange("InfoMessage");
                OnDataChanged();
            }
        }

        public bool UseEnterKeyGestureForSendMessage
        {
            get
            {
                return _keySchemeForSendMessage == KeyGestureSchemeNames.EnterKey;
            }
            // true maps to EnterKey and false to CtrlEnterKey; the key scheme also affects
            // InfoMessage.
            set
            {
                _keySchemeForSendMessage = value
                    ? KeyGestureSchemeNames.EnterKey
                    : KeyGestureSchemeNames.CtrlEnterKey;
                NotifyOfPropertyChange("InfoMessage");
                OnDataChanged();
            }
        }

        public bool OpenDocumentInExternalSoftwareOnDblClick
        {
            get { return _openDocumentInExternalSoftwareOnDblClick; }
            set { _openDocumentInExternalSoftwareOnDblClick = value; OnDataChanged(); }
        }

        public bool DisplayStampsByDefault
        {
            get { return _displayStampsByDefault; }
            set
            {
                _displayStampsByDefault = value;
                NotifyOfPropertyChange("InfoMessage");
                OnDataChanged();
            }
        }

        public IEnumerable<VirtualFileSystemOption> VirtualFileSystems { get; }

        public VirtualFileSystemKind SelectedVirtualFileSystemKind
        {
            get => _virtualFileSystemKind;
            set
            {
                _virtualFileSystemKind = value;
                NotifyOfPropertyChange(nameof(SelectedVirtualFileSystemKind));
                NotifyOfPropertyChange(nameof(InfoMessage));
                OnDataChanged();
            }
        }

        /// <summary>
        /// Only toggles UI state: it never calls OnDataChanged, so it is not saved.
        /// </summary>
        public bool IsAdvancedModeActivated
        {
            get { return _isAdvancedModeActivated; }
            set
            {
                // Skips the notification when the value does not change; the command below can
                // only set it to true.
                if (value == _isAdvancedModeActivated)
                {
                    return;
                }

                _isAdvancedModeActivated = value;
                NotifyOfPropertyChange(nameof(IsAdvancedModeActivated));
            }
        }

        public ICommand ActivateAdvancedModeCommmand => new DelegateCommand(() =>
        {
            IsAdvancedModeActivated = true;
        });

        public IEnumerable<CultureInfo> SupportedCultures
        {
            get { return _supportedCultures; }
            // Assigned once from InitializeCultures during construction; like the other setters it
            // marks data as changed.
            set
            {
                _supportedCultures = value;
                NotifyOfPropertyChange("SupportedCultures");
                OnDataChanged();
            }
        }

        public CultureInfo SelectedCulture
        {
            get { return _selectedCulture; }
            set
            {
                _selectedCulture = value;
                NotifyOfPropertyChange("SelectedCulture");
                NotifyOfPropertyChange("InfoMessage");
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
                NotifyOfPropertyChange("SelectedTheme");
                NotifyOfPropertyChange("InfoMessage");
                OnDataChanged();
            }
        }

        /// <summary>
        /// Returns the restart-required text when any restart-sensitive value differs from what is
        /// stored, and null otherwise.
        /// </summary>
        public string InfoMessage
        {
            get
            {
                // A language counts as changed only if it differs from the stored name. When no
                // name is stored, it also has to differ from the current supported culture,
                // because that is what an empty setting resolves to.
                var isLanguageChanged = _selectedCulture.Name != _settingsProvider.Settings.Language &&
                        (_settingsProvider.Settings.Language != null ||
                         _selectedCulture.Name != ApplicationCultureInfo.GetCurrentCultureFromSupported().Name);

                var isThemeChanged = _selectedTheme != _settingsProvider.Settings.Theme;

                var isKeyGestureSchemeForSendMessageChanged =
                    _keySchemeForSendMessage != _settingsProvider.Settings.KeySchemeForSendMessage;

                var isTrafficCompressionChanged = _compressTraffic != _settingsProvider.Settings.CompressTraffic;

                var isDisplayStampsSettingChanged =
                    _displayStampsByDefault != _settingsProvider.Settings.DisplayStampsByDefault;

                // Compared with the kind in use, not the configured kind, so after saving a
                // different file system the message stays until the active kind matches.
                var isVirtualFileSystemChanged = _virtualFileSystemKind != _clientSettingsService.ActiveVirtualFileSystemKind;

                if (isLanguageChanged ||
                    isThemeChanged ||
                    isKeyGestureSchemeForSendMessageChanged ||
                    isTrafficCompressionChanged ||
                    isDisplayStampsSettingChanged ||
                    isVirtualFileSystemChanged)
                {
                    return Resources.RestartRequiredOptions;
                }

                return null;
            }
        }

        public bool IsAutoimportSupported
        {
            get
            {
                return _userFolderDocumentTracker.IsSupported;
            }
        }

        public string AutoimportDirectory
        {
            get { return _autoimportDirectory; }
            // Throws when the tracker cannot watch folders; the UI is expected to check
            // IsAutoimportSupported first.
            set
            {
                if (!_userFolderDocumentTracker.IsSupported)
                    throw new NotSupportedException();

                // A folder without write permission is rejected with an error dialog, and the
                // previous value is kept without marking data as changed.
                if (!PermissionsHelper.CheckWritePermissionOnDirectory(value))
                {
                    _dialogService.ShowServerError(string.Format(Resources.AutoImportFolderNeedWriteAccessFormatString, value));
                    return;
                }

                SetAutoimportDirectoryCore(value);
                OnDataChanged();
            }
        }

        /// <summary>
        /// Removes every underscore from the resource caption before it is shown as the title.
        /// </summary>
        public string Title => Resources.ClientSettings.Replace("_", string.Empty);

        public ICommand SelectAutoimportDirectoryCommand => _selectAutoimportDirectoryCommand;

        public ICommand SaveCommand => _saveCommand;

        /// <summary>
        /// Sets the folder and notifies without the permission check or the changed mark; the
        /// constructor uses it to load the saved value.
        /// </summary>
        private void SetAutoimportDirectoryCore(string value)
        {
            _autoimportDirectory = value;
            NotifyOfPropertyChange("AutoimportDirectory");
        }

        /// <summary>
        /// Application settings are assigned and persisted in one SaveSettings call. After that the
        /// service-backed values are pushed one by one.
        /// </summary>
        private void Save()
        {
            if (!_isDataChanged)
            {
                return;
            }

            _settingsProvider.Settings.Theme = SelectedTheme;
            _settingsProvider.Settings.Language = SelectedCulture.Name;
            _settingsProvider.Settings.KeySchemeForSendMessage = _keySchemeForSendMessage;
            _settingsProvider.Settings.DisplayStampsByDefault = _displayStampsByDefault;

            if (IsAutoimportSupported)
            {
                _settingsProvider.Settings.AutoimportDirectory = AutoimportDirectory;
                // The tracker's watch path is updated together with the stored folder, so the new
                // folder takes effect without reopening.
                _userFolderDocumentTracker.WatchPath = AutoimportDirectory;
            }

            _settingsProvider.SaveSettings();

            _clientSettingsService.IsAutoRun = _isAutorun;
            _clientSettingsService.ShowNotifications = _showNotifications;
            _clientSettingsService.CompressTraffic = _compressTraffic;
            _clientSettingsService.OpenDocumentInExternalSoftwareOnDblClick = _openDocumentInExternalSoftwareOnDblClick;

            // Only assigned when it differs from the configured kind, so an unchanged selection
            // does not reassign the service value.
            if (_virtualFileSystemKind != _clientSettingsService.VirtualFileSystemKind)
            {
                _clientSettingsService.VirtualFileSystemKind = _virtualFileSystemKind;
            }
        }

        /// <summary>
        /// This and the next three handlers copy the service value and notify the view. They do not
        /// call OnDataChanged, so an outside change discards the pending edit for that option.
        /// </summary>
        private void ShowNotificationsChanged(object sender, EventArgs e)
        {
            _showNotifications = _clientSettingsService.ShowNotifications;
            NotifyOfPropertyChange(nameof(ShowNotifications));
        }

        private void CompressTrafficChanged(object sender, EventArgs e)
        {
            _compressTraffic = _clientSettingsService.CompressTraffic;
            NotifyOfPropertyChange(nameof(CompressTraffic));
        }

        private void OpenDocumentInExternalSoftwareOnDblClickChanged(object sender, EventArgs e)
        {
            _openDocumentInExternalSoftwareOnDblClick = _clientSettingsService.OpenDocumentInExternalSoftwareOnDblClick;
            NotifyOfPropertyChange(nameof(OpenDocumentInExternalSoftwareOnDblClick));
        }

        private void IsAutorunChanged(object sender, EventArgs e)
        {
            _isAutorun = _clientSettingsService.IsAutoRun;
            NotifyOfPropertyChange("IsAutorun");
        }

        private void SelectAutoImportDirectory()
        {
            string path;
            // The dialog starts at the current folder; a false or null result leaves the setting
            // unchanged. A chosen path still goes through the permission check in the setter.
            if (_dialogService.ShowOpenDirectoryDialog(
                Resources.AutoimportOpenDirectoryDialogDescription,
                _autoimportDirectory,
                out path) == true)
            {
                AutoimportDirectory = path;
            }
        }
        
        /// <summary>
        /// Uses the saved language only when it is non-empty and matches a supported culture name
        /// exactly. For example, a saved "de-DE" with "de-DE" in the list selects it. Anything else
        /// falls back to ApplicationCultureInfo.GetCurrentCultureFromSupported.
        /// </summary>
        private void InitializeCultures()
        {
            SupportedCultures = ApplicationCultureInfo.GetSupportedCultures();
            var savedLanguageName = _settingsProvider.Settings.Language;
            var foundSavedCulture = !String.IsNullOrEmpty(savedLanguageName) && SupportedCultures.Any(x => x.Name == savedLanguageName);
            _selectedCulture = foundSavedCulture ? SupportedCultures.First(x => x.Name == savedLanguageName) : ApplicationCultureInfo.GetCurrentCultureFromSupported();
        }

        /// <summary>
        /// The single place that marks pending edits and refreshes the save command's availability.
        /// </summary>
        private void OnDataChanged()
        {
            _isDataChanged = true;
            _saveCommand.RaiseCanExecuteChanged();
        }
    }
}
