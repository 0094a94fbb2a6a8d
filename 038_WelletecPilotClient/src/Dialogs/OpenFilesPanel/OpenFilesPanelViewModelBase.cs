/*
 * Base for panels that list files still held open and wait for them to close. The constructor
 * subscribes to the monitor and rebuilds OpenFiles on each change. When the list becomes empty, a
 * one-shot timer calls Continue after three seconds unless files reappear first. Continue is
 * reached from that timer or from ForceActionCommand. It stops the timer, unsubscribes, closes the
 * view with true and then runs the caller's continue action. Subclasses supply Title and
 * ForceActionCaption.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Dialogs.OpenFilesPanel
{
    internal abstract class OpenFilesPanelViewModelBase : PropertyChangedBase, ITitleProvider
    {
        private  ObservableCollection<string> _openFiles;
        protected readonly IOpenedFilesMonitor _openedFilesMonitor;
        private readonly Action _continueAction;
        private DelegateCommand _forceActionCommand;
        private Timer _contionueActionTimer;
        /// <summary>
        /// 3 * 1000 ms gives the three-second wait before an empty list continues on its own.
        /// </summary>
        private const int CONTINUE_TIMER_DELAY = 3 * 1000;

        public abstract string Title { get; }
        protected abstract string ForceActionCaption { get; }

        protected OpenFilesPanelViewModelBase(IOpenedFilesMonitor openedFilesMonitor, Action continueAction)
        {
            _openedFilesMonitor = openedFilesMonitor;
            // The subscription is removed in Continue, when the view closes.
            _openedFilesMonitor.OpenedFileNamesChanged += OnOpenedFilesNamesChanged;
            _continueAction = continueAction;
            // ForceActionCaption is abstract and read here, during the base constructor, so an
            // override must not rely on fields the subclass sets in its own constructor.
            InitializeCommands();
            // Invalidate is virtual and runs before any subclass constructor body; an override can
            // use _openedFilesMonitor because that field is assigned above.
            Invalidate();
        }

        private void OnOpenedFilesNamesChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void InitializeCommands()
        {
            _forceActionCommand = new DelegateCommand(Continue) { Caption = ForceActionCaption};
        }

        protected virtual void Invalidate()
        {
            var list = _openedFilesMonitor.GetOpenedFileNames();
            // Each empty list stops any earlier timer, then creates and starts a new one.
            if (!list.Any())
            {
                if(_contionueActionTimer != null)
                    _contionueActionTimer.Stop();
                _contionueActionTimer = new Timer();
                _contionueActionTimer.AutoReset = false;
                _contionueActionTimer.Interval = CONTINUE_TIMER_DELAY;
                // System.Timers.Timer raises Elapsed on a thread-pool thread unless
                // SynchronizingObject is set, so an automatic Continue runs off the UI thread.
                _contionueActionTimer.Elapsed += (s, a) => Continue();
                _contionueActionTimer.Start();
            }
            else
            {
                // When files reappear, the pending timer is cancelled.
                if(_contionueActionTimer != null)
                    _contionueActionTimer.Stop();
            }
            // A new collection is assigned each time, so bindings see a property change rather
            // than item changes.
            OpenFiles = new ObservableCollection<string>(list);

        }

        public ObservableCollection<string> OpenFiles
        {
            get { return _openFiles; }
            set
            {
                _openFiles = value;
                NotifyOfPropertyChange("OpenFiles");
            }
        }

        public ICommand ForceActionCommand 
        {
            get { return _forceActionCommand; }
        }
        
        /// <summary>
        /// Stops the timer first so a forced continue is not repeated when a pending timer fires;
        /// the order of closing before running the action is kept by both callers.
        /// </summary>
        private void Continue()
        {
            if(_contionueActionTimer != null)
                _contionueActionTimer.Stop();
            _openedFilesMonitor.OpenedFileNamesChanged -= OnOpenedFilesNamesChanged;
            CloseView(true);
            _continueAction.Invoke();
        }
    }
}
