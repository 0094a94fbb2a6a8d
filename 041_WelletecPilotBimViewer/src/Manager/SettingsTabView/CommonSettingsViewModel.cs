/*
 * Backs the common settings tab: it loads the shared settings object, derives edit rights from two
 * security checks, shows whether source files are processed automatically, and reports the
 * server's thread settings and version. LoadSettings runs on each activation and on cancel. It
 * fills the processing toggle first and the server status second, and OnError turns any failure
 * into one message. SaveSettings writes the toggle back as a serialized attribute on the object
 * that the last load fetched, so a load must have succeeded before a save can target it.
 * ResetSettings only changes the toggle on screen.
 */
using Welletec.Pilot.BimConverters.Core;
using Welletec.Pilot.BimUtils.SettingsData;
using Welletec.Pilot.BimUtils.Serialization;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Data.AsyncServices;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Security;
using Welletec.Pilot.SDK;
using System;
using System.Threading.Tasks;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;

namespace Welletec.Pilot.BimViewer.Manager.SettingsTabView
{
    public class CommonSettingsViewModel : SettingsPartViewModel
    {
        private readonly IParsingSettingsSerializer _settingsSerializer;
        private readonly IDialogService _dialogService;
        private readonly ISecurityService _securityService;
        private readonly IObjectModifier _modifier;
        private readonly ICommonSettingsService _commonSettingsService;
        private readonly IRequestExceptionListener _requestExceptionListener;
        private readonly IServerManagerService _managerService;
        /// <summary>
        /// Holds the failure text shown when no request exception listener was supplied; each load
        /// clears it first.
        /// </summary>
        private string _error;
        /// <summary>
        /// Connection status text; it stays empty unless the server returns non-null service
        /// settings.
        /// </summary>
        private string _connected;
        private string _threadsCount;
        private string _threadCountType;
        private bool _isAutomaticProcessing;
        /// <summary>
        /// The settings object fetched by the last load; saving edits this instance.
        /// </summary>
        private IDataObject _targetObject;

        public CommonSettingsViewModel(IObjectsRepository objectsRepository,
            IObjectModifier modifier,
            IDialogService dialogService,
            ISecurityService securityService,
            IParsingSettingsSerializer settingsSerializer,
            ICommonSettingsService commonSettingsService,
            IRequestExceptionListener requestExceptionListener,
            IServerManagerService managerService) : base(objectsRepository)
        {
            _settingsSerializer = settingsSerializer;
            _dialogService = dialogService;
            _securityService = securityService;
            _modifier = modifier;
            _commonSettingsService = commonSettingsService;
            _requestExceptionListener = requestExceptionListener;
            _managerService = managerService;
        }

        public string Error
        {
            get => _error;
            set
            {
                _error = value;
                NotifyOfPropertyChange(nameof(Error));
            }
        }
        public string Connected
        {
            get => _connected;
            set
            {
                _connected = value;
                NotifyOfPropertyChange(nameof(Connected));
            }
        }

        public string ThreadsCount
        {
            get => _threadsCount;
            set
            {
                _threadsCount = value;
                NotifyOfPropertyChange(nameof(ThreadsCount));
            }
        }

        public string ThreadCountType
        {
            get => _threadCountType;
            set
            {
                _threadCountType = value;
                NotifyOfPropertyChange(nameof(ThreadCountType));
            }
        }

        public bool IsAutomaticProcessing
        {
            get => _isAutomaticProcessing;
            set
            {
                _isAutomaticProcessing = value;
                NotifyOfPropertyChange(nameof(IsAutomaticProcessing));
            }
        }

        /// <summary>
        /// Leaves edit mode before reloading, so the reloaded values appear read-only; being async
        /// void, the caller does not wait for the load.
        /// </summary>
        public override async void OnActivated()
        {
            IsEditMode = false;
            await this.LoadSettings();
        }

        public override string ToString() =>
            Resources.CommonSettings;

        private void OnError(Exception e)
        {
            // Builds the message from the request-failed format and the server component name; a
            // message such as timeout is appended after a colon, while a null exception or an
            // empty message leaves the base text as is.
            var text = string.Format(Resources.RequestFailedFormatString, Resources.BimServerComponentName);

            var exceptionText = e?.Message;
            if (!string.IsNullOrEmpty(exceptionText))
                text += $": {exceptionText}";

            // A supplied listener receives the error instead of the Error property, so Error stays
            // null in that case.
            if (_requestExceptionListener != null)
                _requestExceptionListener.OnError(new Exception(text));
            else
                Error = text;
        }

        protected override void SaveSettings()
        {
            // Only the author, timestamp and processing type are stored; true maps to Automatic
            // and false to Manual.
            var commonSettings = new CommonSettings
            {
                AuthorId = _objectsRepository.GetCurrentPerson().Id,
                ChangedDateUtc = DateTime.UtcNow,
                SourceFilesProcessingType = this.IsAutomaticProcessing ? SourceFilesProcessingType.Automatic : SourceFilesProcessingType.Manual
            };

            _modifier.Edit(_targetObject)
                .SetAttribute("bim_common_settings", _settingsSerializer.Serialize(commonSettings));
            // Apply commits the attribute edit; the base save and the author display follow only
            // after it returns.
            _modifier.Apply();
            
            base.SaveSettings();
            SetChangeAuthor(commonSettings);
        }

        protected override async void Cancel()
        {
            // The reload finishes before the base cancel runs, so the stored values are back in
            // place first.
            await LoadSettings();
            base.Cancel();
        }

        protected override void ResetSettings()
        {
            // Defaults are applied to the view only; nothing is written until SaveSettings.
            var defaultSettings = new CommonSettings().ToDefault();
            defaultSettings.AuthorId = _objectsRepository.GetCurrentPerson().Id;
            defaultSettings.ChangedDateUtc = DateTime.UtcNow;
            
            SetCommonSettings(defaultSettings);
        }

        private async Task LoadSettings()
        {
            // Clearing the status first means a failed load leaves no stale connected text from an
            // earlier load.
            Connected = string.Empty;
            Error = null;
            
            try
            {
                _targetObject = await _objectsRepository.GetObjectAsync(BimGlobalSettings.SettingsObjectId, _dialogService.Dispatcher, _cancellationTokenSource.Token);
                
                // Editing needs both Edit access to the object and permission to change the common
                // settings attribute.
                var hasReadAccess = _securityService.HasAccess(_targetObject, AccessLevel.Edit);
                var hasChangeAccess = _securityService.CanChangeAttribute("bim_common_settings", _targetObject);
                HasEditRights = hasReadAccess && hasChangeAccess;

                // The toggle is filled before the server calls, so a server failure below still
                // leaves the stored processing type on screen.
                var settings = ReadSettings(_targetObject);
                SetChangeAuthor(settings);
                SetCommonSettings(settings);

                // Both server calls use the view model's cancellation token, and an exception from
                // either goes to OnError.
                var serviceSettings = await _commonSettingsService.GetServiceSettingsAsync(_cancellationTokenSource.Token);
                var version = await _managerService.GetVersionAsync(_cancellationTokenSource.Token);
                SetServiceSettings(serviceSettings, version);
            }
            catch (Exception exception)
            {
                OnError(exception);
            }
        }

        private CommonSettings ReadSettings(IDataObject targetObject)
        {
            // The attribute is read with no presence check, so a missing or unreadable value
            // throws into the catch in LoadSettings.
            var serializedSettings = targetObject.Attributes["bim_common_settings"].ToString();
            return _settingsSerializer.DeserializeCommon(serializedSettings);
        }

        private void SetServiceSettings(ServiceSettings serviceSettings, string version)
        {
            // A null result leaves ThreadsCount and ThreadCountType at their previous values, and
            // Connected stays empty as LoadSettings left it.
            if (serviceSettings == null)
                return;

            ThreadsCount = $"{Resources.IfcNumberThreads}: {serviceSettings.ThreadsCount}";
            ThreadCountType = $"{serviceSettings.ThreadCountType}";
            Connected = string.Format(Resources.ConnectedVersionFormatString, Resources.BimServerComponentName, version);
        }

        private void SetCommonSettings(CommonSettings settings)
        {
            // Any type other than Automatic, including Manual, shows as unchecked.
            IsAutomaticProcessing = settings.SourceFilesProcessingType == SourceFilesProcessingType.Automatic;
        }
    }
}
