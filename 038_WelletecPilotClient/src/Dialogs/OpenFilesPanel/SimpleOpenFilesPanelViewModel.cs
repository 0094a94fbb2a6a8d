/*
 * Open-files list that only displays the monitor's current file names. Its Invalidate override
 * replaces the base logic, so no timer starts and the panel never continues by itself. The force
 * caption is null.
 */
using System;
using System.Collections.ObjectModel;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Dialogs.OpenFilesPanel
{
    internal class SimpleOpenFilesPanelViewModel : OpenFilesPanelViewModelBase
    {
        public SimpleOpenFilesPanelViewModel(IOpenedFilesMonitor openedFilesMonitor, Action continueAction)
            : base(openedFilesMonitor, continueAction)
        {
        }

        /// <summary>
        /// Runs from the base constructor too, before this constructor body, and each later change
        /// only rebuilds the list.
        /// </summary>
        protected override void Invalidate()
        {
            var list = _openedFilesMonitor.GetOpenedFileNames();
            OpenFiles = new ObservableCollection<string>(list);
        }

        public override string Title { get { return "Open files list"; }}
        protected override string ForceActionCaption { get { return null; } }
    }
}
