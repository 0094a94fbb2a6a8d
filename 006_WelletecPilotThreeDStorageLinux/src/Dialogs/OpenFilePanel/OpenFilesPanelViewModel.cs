/*
 * Backs a dialog that lists the files an opened-files monitor reports as open and lets the user
 * cancel or force the pending action anyway. The constructor subscribes to the monitor's change
 * event and fills OpenFiles at once, and each later change refreshes the list again. Both commands
 * take the dialog window as their parameter: Cancel closes it with false, while the force command
 * closes it with true and then runs the supplied continue action. Subclasses supply only the title
 * and the force button's caption.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Windows.Input;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.Tools;
using Welletec.Pilot.ThreeDStorageLinux.Properties;
using Welletec.Pilot.VirtualFileSystem;
using ReactiveUI;
using Welletec.Pilot.Common;
using Welletec.Pilot.ThreeDStorageLinux.ViewModels;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.OpenFilePanel
{
    public abstract class OpenFilesPanelViewModel : ViewModelBase
    {
        private readonly IOpenedFilesMonitor _openedFilesMonitor;
        private readonly Action _continueAction;

        private readonly ReactiveCommand<PilotDialog, Unit> _forceActionCommand;
        private readonly ReactiveCommand<PilotDialog, Unit> _cancelCommand;

        public OpenFilesPanelViewModel(IOpenedFilesMonitor openedFilesMonitor,
            Action continueAction)
        {
            _openedFilesMonitor = openedFilesMonitor;
            _openedFilesMonitor.OpenedFileNamesChanged += OnOpenedFileNamesChanged;
            _continueAction = continueAction;
#pragma warning disable IL2026 // RequiresUnreferencedCode
            _forceActionCommand = ReactiveCommand.Create<PilotDialog>(Continue);
            _cancelCommand = ReactiveCommand.Create<PilotDialog>(Cancel);
#pragma warning restore IL2026 // RequiresUnreferencedCode
            Invalidate();
        }

        private void OnOpenedFileNamesChanged(object sender, EventArgs e) => Invalidate();

        private void Cancel(PilotDialog window)
        {
            window.CloseWithResult(false);
        }

        private void Continue(PilotDialog window)
        {
            // The window is asked to close with result true before the continue action is invoked,
            // so the action runs after the dialog has been told to close.
            window.CloseWithResult(true);
            _continueAction();
        }

        public ICommand ForceActionCommand => _forceActionCommand;

        public ICommand CancelCommand => _cancelCommand;

        protected void Invalidate()
        {
            var openFileNames = _openedFilesMonitor.GetOpenedFileNames();
            // A new list is built on every refresh and the change is raised by hand, because
            // OpenFiles is a plain auto-property that notifies nothing when set.
            OpenFiles = openFileNames.ToList();
            this.RaisePropertyChanged(nameof(OpenFiles));
        }

        public List<string> OpenFiles { get; set; }
        public abstract string Title { get; }

        public abstract string ForceActionCaption { get; }
    }
}
