/*
 * Drives the update panel: every state the update listener raises is turned into a fresh
 * panel-fields object, and a notification goes out only when the fields differ. A check runs under
 * a lock, records whether the user asked for it, and sends the beta setting and the request to the
 * injected update manager. Errors, including a missing manager, go back through the listener.
 * InjectUpdateManager must be called before a check can reach the manager.
 */
using System;
using System.Windows.Media;
using Welletec.Pilot.Updater.Interface;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsViewer.Properties;

namespace Welletec.Pilot.XpsViewer
{
    /// <summary>
    /// The update panel above the document: its fields follow the update listener's states. A check
    /// goes to the update manager injected (on the beta channel when the settings ask); without
    /// one the listener is told the updater is not available.
    /// </summary>
    public class XpsViewerUpdatePanelViewModel : PropertyChangedBase
    {
        private readonly IUpdatableApp _updatableApp;
        private readonly IUpdatableViewer _updatableViewer;
        private readonly IApplicationSettingsProvider _settingsProvider;
        private readonly IXpsViewerUpdateListener _updateListener;
        /// <summary>
        /// Serialises checks only; the state handler reads _isForcedCheck and _updateManager
        /// without it.
        /// </summary>
        private readonly object _lockObj = new object();
        private IXpsViewerUpdateManager _updateManager;
        private XpsViewerUpdatePanelFields _panelFields = new XpsViewerUpdatePanelFields();
        /// <summary>
        /// Set by each check and read by the state handler, so a state arriving after a later check
        /// is shown with that later check's setting.
        /// </summary>
        private bool _isForcedCheck;

        public XpsViewerUpdatePanelViewModel(IUpdatableApp updatableApp, IUpdatableViewer updatableViewer,
            IApplicationSettingsProvider settingsProvider, IXpsViewerUpdateListener updateListener)
        {
            _updatableApp = updatableApp;
            _updatableViewer = updatableViewer;
            _settingsProvider = settingsProvider;
            _updateListener = updateListener;
            // Subscribed for the model's whole life; nothing in this class ever unsubscribes.
            _updateListener.XpsViewerUpdaterStateChanged += OnUpdaterStateChanged;
        }

        public XpsViewerUpdatePanelFields PanelFields
        {
            get => _panelFields;
            private set
            {
                // Uses the fields type's own Equals, so a state that yields the same panel raises
                // no change.
                if (_panelFields.Equals(value))
                    return;
                _panelFields = value;
                NotifyOfPropertyChange(nameof(PanelFields));
            }
        }

        public void InjectUpdateManager(IXpsViewerUpdateManager updateManager)
        {
            // A null manager is refused here, so _updateManager is null only until the first
            // injection.
            _updateManager = updateManager ?? throw new ArgumentNullException(nameof(updateManager));
        }

        /// <summary>
        /// forced: asked by the user, so an up-to-date answer is shown too.
        /// </summary>
        public void CheckClientIsUpToDate(bool forced)
        {
            lock (_lockObj)
            {
                // Set before the manager is called, so states raised during this call already see
                // it.
                _isForcedCheck = forced;
                if (_updateManager == null)
                {
                    // A missing updater is reported as an update error, so it appears wherever
                    // other update errors do.
                    _updateListener.XpsViewerUpdateError(new XpsViewerUpdateException(Resources.PilotUpdaterNotInstalledOrStopped));
                    return;
                }
                try
                {
                    // Copied from the settings on every check, so a changed beta option applies
                    // from the next check.
                    _updateManager.CheckBetaChannel = _settingsProvider.Settings.CheckBetaChannel;
                    _updateManager.CheckIfClientIsUpToDate();
                }
                catch (Exception e)
                {
                    // Failures go to the listener rather than to the caller, so a check never
                    // throws.
                    _updateListener.XpsViewerUpdateError(e);
                }
            }
        }

        private void OnUpdaterStateChanged(object sender, XpsViewerUpdateStateEventArgs e)
        {
            // Every state starts from new default fields, so flags from the previous state never
            // carry over; a state not listed below leaves all defaults.
            var fields = new XpsViewerUpdatePanelFields { IsForcedCheckUpdateActual = _isForcedCheck };
            switch (e.State)
            {
                case XpsViewerUpdateState.UpToDate:
                    // Up to date is shown only for a forced check; an automatic one keeps the
                    // panel hidden.
                    fields.IsPanelVisible = _isForcedCheck;
                    fields.InfoMessage = Resources.UpdateIsNotRequered;
                    break;
                case XpsViewerUpdateState.NewReleaseAvailable:
                    fields.IsPanelVisible = true;
                    fields.IsReleaseAvailable = true;
                    // The null-conditional leaves the version blank if no manager has been
                    // injected.
                    fields.InfoMessage = $"{Resources.updateAvailableOnTheServerText0} {_updateManager?.AvailableVersion} {Resources.updateAvailableOnTheServerText1}";
                    break;
                case XpsViewerUpdateState.NewBetaAvailable:
                    fields.IsPanelVisible = true;
                    fields.IsBetaAvailable = true;
                    fields.InfoMessage = $"{Resources.betaAvailableOnTheServerText0} {_updateManager?.AvailableVersion} {Resources.betaAvailableOnTheServerText1}";
                    break;
                case XpsViewerUpdateState.DownloadStarted:
                case XpsViewerUpdateState.DownloadInProgress:
                    fields.IsPanelVisible = true;
                    fields.IsUpdateInProgress = true;
                    // Both download states show the same progress bar and message, which is built
                    // from the event's progress value.
                    fields.Progress = e.Progress;
                    fields.InfoMessage = string.Format(Resources.XpsViewerUpdateProgressText, e.Progress);
                    break;
                case XpsViewerUpdateState.DownloadFinished:
                    fields.IsPanelVisible = true;
                    fields.IsRestartButtonVisible = true;
                    fields.InfoMessage = Resources.PilotClientUpdateRestartRequiered;
                    break;
                case XpsViewerUpdateState.DownloadError:
                    // A download error is shown only for a forced check, in red, with an empty
                    // text if the event has none.
                    fields.IsPanelVisible = _isForcedCheck;
                    fields.ErrorMessage = e.ErrorMessage ?? string.Empty;
                    fields.InfoColor = Brushes.Red;
                    break;
            }
            PanelFields = fields;
        }
    }
}
