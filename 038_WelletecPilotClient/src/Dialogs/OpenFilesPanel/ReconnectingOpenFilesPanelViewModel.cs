/*
 * Open-files panel shown before reconnecting, with fixed reconnect texts for the title and force
 * button. Refreshing, continuing automatically when no files remain and forcing all come from the
 * base class with the caller's continue action.
 */
using System;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Dialogs.OpenFilesPanel
{
    internal class ReconnectingOpenFilesPanelViewModel : OpenFilesPanelViewModelBase
    {
        public ReconnectingOpenFilesPanelViewModel(IOpenedFilesMonitor openedFilesMonitor, Action continueAction)
            : base(openedFilesMonitor, continueAction)
        {
        }

        public override string Title
        {
            get { return Resources.OpenFilesDialogReconnectCaption; }
        }

        protected override string ForceActionCaption
        {
            get { return Resources.OpenFilesDialogReconnectForceAction; }
        }
    }
}
