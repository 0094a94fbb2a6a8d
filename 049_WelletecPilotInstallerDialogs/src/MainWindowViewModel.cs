/*
 * Turns the Burn engine's callbacks into screen changes for one setup window. The constructor
 * attaches every engine handler before it starts detection. The detect handlers fill _isInstalled,
 * _isDowngrade and _relatedVersion, which OnDetectComplete reads once to choose the first screen.
 * The screen view models call back into StartAction, Cancel and Close, and the progress and finish
 * screens read InstallationMode when they are built, so the mode is always set before CurrentView
 * changes. Handlers on the engine's thread write plain fields directly but queue every bound
 * property change onto the dispatcher.
 */
using System;
using System.Windows.Threading;
using Caliburn.Micro;
using Welletec.Pilot.Installer.Dialogs.Enums;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Welletec.Pilot.Installer.Dialogs
{
    /// <summary>
    /// Leads the setup through Burn's phases: it starts detection at construction, shows the
    /// install, update or maintenance screen for what was detected, plans and applies the chosen
    /// action with the progress screen, and ends on the finish screen (with no full UI, the run
    /// ends when the action is applied). Engine events arrive on the engine's thread and are
    /// handed to the dispatcher.
    /// </summary>
    public class MainWindowViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Stored as the final result by Close when the run ends before an apply has finished.
        /// </summary>
        private const int UserCancelled = 1602;

        protected readonly Model _model;
        protected readonly Dispatcher _dispatcher;
        protected readonly IDialogService _dialogService;
        /// <summary>
        /// Set during detection to the version of a related bundle reported as a major upgrade or
        /// downgrade; a non-null value on a machine without this bundle selects the update screen.
        /// </summary>
        protected Version _relatedVersion;

        private object _currentView;
        private string _title;
        private int _progress;
        private InstallationMode _installationMode;
        private BurnInstallationState _state;
        /// <summary>
        /// Written by OnDetectBegin on the engine's thread before OnDetectComplete reads it.
        /// </summary>
        private bool _isInstalled;
        private bool _isDowngrade;
        /// <summary>
        /// Cancel writes this on the UI thread and OnProgress reads it on the engine's thread;
        /// volatile makes the write visible there without a lock. Once set, it is never cleared.
        /// </summary>
        private volatile bool _cancelRequested;

        public MainWindowViewModel(Model model, Dispatcher dispatcher, bool isServer, bool isShowRunCheck)
        {
            _model = model;
            _dispatcher = dispatcher;
            // The dialog service gets this view model so the screens it builds can call back into
            // it.
            _dialogService = new DialogService(this, dispatcher, isServer, isShowRunCheck);
            Title = string.Format(LocalizationResources.strTitleInstallFormat, ProductName);
            // Stays Initializing until OnDetectComplete replaces it with Present or NotPresent.
            State = BurnInstallationState.Initializing;

            // All handlers are attached before Detect is called below; otherwise events raised for
            // this detection could be missed.
            Bootstrapper.DetectBegin += OnDetectBegin;
            Bootstrapper.DetectRelatedBundle += OnDetectRelatedBundle;
            Bootstrapper.DetectComplete += OnDetectComplete;
            Bootstrapper.PlanComplete += OnPlanComplete;
            Bootstrapper.CacheAcquireProgress += OnCacheAcquireProgress;
            Bootstrapper.ExecuteProgress += OnExecuteProgress;
            Bootstrapper.Error += OnError;
            Bootstrapper.ApplyComplete += OnApplyComplete;

            Bootstrapper.Engine.Detect();
        }

        public BootstrapperApplication Bootstrapper
        {
            get { return _model.Bootstrapper; }
        }

        public Model Model
        {
            get { return _model; }
        }

        /// <summary>
        /// The window's handle: the owner of the dialogs and of the engine's apply.
        /// </summary>
        public IntPtr Hwnd { get; set; }

        public string ProductName
        {
            get { return _model.BundleInfo.BundleAttributes.DisplayName; }
        }

        /// <summary>
        /// This setter and those below raise the change notification on every write, even when the
        /// value is unchanged.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                NotifyOfPropertyChange(nameof(Title));
            }
        }

        public object CurrentView
        {
            get { return _currentView; }
            set
            {
                _currentView = value;
                NotifyOfPropertyChange(nameof(CurrentView));
            }
        }

        public InstallationMode InstallationMode
        {
            get { return _installationMode; }
            set
            {
                _installationMode = value;
                NotifyOfPropertyChange(nameof(InstallationMode));
            }
        }

        public BurnInstallationState State
        {
            get { return _state; }
            set
            {
                _state = value;
                NotifyOfPropertyChange(nameof(State));
            }
        }

        /// <summary>
        /// Overall progress of the applied action, in percent.
        /// </summary>
        public int Progress
        {
            get { return _progress; }
            set
            {
                // Written only through the dispatcher from OnProgress, so the binding updates on
                // the UI thread.
                _progress = value;
                NotifyOfPropertyChange(nameof(Progress));
            }
        }

        /// <summary>
        /// The last error the engine reported, shown on the finish screen.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Records the action in the model before asking the engine to plan it, so ApplyAction can
        /// log it. Success or failure arrives later in OnPlanComplete.
        /// </summary>
        public void PlanAction(LaunchAction action)
        {
            LogMessage("Planning {0}", action);
            _model.PlannedAction = action;
            Bootstrapper.Engine.Plan(action);
        }

        public void ApplyAction()
        {
            LogMessage("Applying {0}", _model.PlannedAction);
            // While State is Applying, a Close counts as a user cancel, until OnApplyComplete sets
            // Applied or Failed.
            State = BurnInstallationState.Applying;
            Bootstrapper.Engine.Apply(Hwnd);
        }

        /// <summary>
        /// Runs an action the user chose: plans it, shows the progress screen and applies it (the
        /// engine runs plan and apply in that order).
        /// </summary>
        public void StartAction(LaunchAction action, InstallationMode mode)
        {
            // The mode is set before the progress view is built because ProgressViewModel reads it
            // for its message, and it stays for FinishViewModel at the end.
            InstallationMode = mode;
            Title = string.Format(GetTitleFormat(mode), ProductName);
            PlanAction(action);
            CurrentView = _dialogService.GetProgressView(false);
            // Apply is requested at once, without waiting for OnPlanComplete; a failed plan is
            // handled there by switching to the finish screen.
            ApplyAction();
        }

        /// <summary>
        /// Asks the engine to stop the running action at its next progress report.
        /// </summary>
        public void Cancel()
        {
            LogMessage("Cancel requested");
            _cancelRequested = true;
        }

        /// <summary>
        /// Ends the run; before anything was applied, that is the user's cancel.
        /// </summary>
        public void Close()
        {
            // Example: closing the install or update screen leaves State as Present, NotPresent or
            // Update, so UserCancelled is stored. After a detect failure or a downgrade, State is
            // Failed, so the result is left as it was.
            if (State != BurnInstallationState.Applied && State != BurnInstallationState.Failed)
                _model.FinalResult = UserCancelled;
            _dispatcher.InvokeShutdown();
        }

        protected void LogMessage(string format, params object[] args)
        {
            Bootstrapper.Engine.Log(LogLevel.Verbose, string.Format(format, args));
        }

        private void OnDetectBegin(object sender, DetectBeginEventArgs e)
        {
            _isInstalled = e.Installed;
        }

        private void OnDetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            LogMessage("Related bundle {0} {1}: {2}", e.ProductCode, e.Version, e.Operation);
            // A downgrade sets both the flag and the version, a major upgrade only the version;
            // other operations are only logged. With several related bundles, the last reported
            // version wins.
            if (e.Operation == RelatedOperation.Downgrade)
                _isDowngrade = true;
            if (e.Operation == RelatedOperation.MajorUpgrade || e.Operation == RelatedOperation.Downgrade)
                _relatedVersion = e.Version;
        }

        protected virtual void OnDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            LogMessage("OnDetectComplete has been invoked with params: e.Status = {0}", e.Status);
            // The event comes on the engine's thread, so the screen choice is queued to the
            // dispatcher with the event arguments captured.
            _dispatcher.BeginInvoke((Action)delegate
            {
                // Set first so that the branches below that call Finish or choose the update
                // screen can override it.
                State = _isInstalled ? BurnInstallationState.Present : BurnInstallationState.NotPresent;
                // Checks run in this order: failed detection, downgrade, installed, related
                // bundle, new install. Example: an installed bundle with an older related bundle
                // present shows the maintenance screen, since _isInstalled is tested before
                // _relatedVersion.
                if (e.Status < 0)
                {
                    Finish(InstallationMode.Failure, BurnInstallationState.Failed);
                }
                else if (_isDowngrade)
                {
                    Finish(InstallationMode.Downgrade, BurnInstallationState.Failed);
                }
                else if (_isInstalled)
                {
                    Title = string.Format(LocalizationResources.strTitleRepairFormat, ProductName);
                    CurrentView = _dialogService.GetMaintenanceWelcomeView();
                }
                else if (_relatedVersion != null)
                {
                    State = BurnInstallationState.Update;
                    Title = string.Format(LocalizationResources.strTitleUpdateFormat, ProductName);
                    CurrentView = _dialogService.GetUpdateView();
                }
                else
                {
                    CurrentView = _dialogService.GetInstallView();
                }
            });
        }

        /// <summary>
        /// Only a failed plan is acted on; on success, the apply already requested by StartAction
        /// proceeds.
        /// </summary>
        private void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            LogMessage("OnPlanComplete: e.Status = {0}", e.Status);
            if (e.Status < 0)
                _dispatcher.BeginInvoke((Action)(() => Finish(InstallationMode.Failure, BurnInstallationState.Failed)));
        }

        private void OnCacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            OnProgress(e.OverallPercentage, e);
        }

        private void OnExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            OnProgress(e.OverallPercentage, e);
        }

        /// <summary>
        /// Called on the engine's thread by both progress events with the overall percentage; the
        /// progress update is queued, not awaited.
        /// </summary>
        private void OnProgress(int overallPercentage, ResultEventArgs e)
        {
            _dispatcher.BeginInvoke((Action)(() => Progress = overallPercentage));
            // Result must be set before returning, since the engine reads it from the event
            // arguments; once the flag is set, every later report answers Cancel.
            if (_cancelRequested)
                e.Result = Result.Cancel;
        }

        private void OnError(object sender, ErrorEventArgs e)
        {
            // Looks up the failing package by id; when none matches, the raw package id stands as
            // its name in the message.
            var package = _model.BundleInfo.Packages.Find(p => p.Id == e.PackageId);
            // Runs on the engine's thread and raises no change notification; FinishViewModel reads
            // the value once when it is built.
            ErrorMessage = string.Format(LocalizationResources.PackageErrorFormatString, package == null ? e.PackageId : package.DisplayName, e.ErrorMessage);
            LogMessage(ErrorMessage);
        }

        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            LogMessage("OnApplyComplete: e.Status = {0}, e.Restart = {1}", e.Status, e.Restart);
            // Recorded at once on the engine's thread, so the result is kept even when the window
            // shuts down without a finish screen.
            _model.FinalResult = e.Status;
            _dispatcher.BeginInvoke((Action)delegate
            {
                // Without the full UI no finish screen is shown; only the state is set before
                // shutting down.
                if (Bootstrapper.Command.Display != Display.Full)
                {
                    State = e.Status < 0 ? BurnInstallationState.Failed : BurnInstallationState.Applied;
                    _dispatcher.InvokeShutdown();
                    return;
                }

                // Cancel is tested before the status, so a cancelled run shows the cancel message
                // even though its status is a failure. A required restart takes precedence over
                // plain success, and plain success keeps the mode StartAction set, so the finish
                // message names the action performed.
                if (_cancelRequested)
                    Finish(InstallationMode.Cancel, BurnInstallationState.Failed);
                else if (e.Status < 0)
                    Finish(InstallationMode.Failure, BurnInstallationState.Failed);
                else if (e.Restart == ApplyRestart.RestartRequired)
                    Finish(InstallationMode.RestartRequired, BurnInstallationState.Applied);
                else
                    Finish(InstallationMode, BurnInstallationState.Applied);
            });
        }

        /// <summary>
        /// Mode and state are set before the finish view is built, because FinishViewModel reads
        /// InstallationMode in its constructor to pick its message and its run-check box.
        /// </summary>
        private void Finish(InstallationMode mode, BurnInstallationState state)
        {
            InstallationMode = mode;
            State = state;
            CurrentView = _dialogService.GetFinishView();
        }

        /// <summary>
        /// Install, and every mode without its own case, uses the install title format.
        /// </summary>
        private static string GetTitleFormat(InstallationMode mode)
        {
            switch (mode)
            {
                case InstallationMode.Repair:
                    return LocalizationResources.strTitleRepairFormat;
                case InstallationMode.Uninstall:
                    return LocalizationResources.strTitleUninstallFormat;
                case InstallationMode.Update:
                    return LocalizationResources.strTitleUpdateFormat;
                default:
                    return LocalizationResources.strTitleInstallFormat;
            }
        }
    }
}
