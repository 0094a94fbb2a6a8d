/*
 * Dialog wording for the case where a reconnect is requested while files are still open.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.ThreeDStorageLinux.Properties;
using Welletec.Pilot.VirtualFileSystem;
using System;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.OpenFilePanel.ViewModels
{
    public class ReconnectingOpenFilesPanelViewModel : OpenFilesPanelViewModel
    {
        public ReconnectingOpenFilesPanelViewModel(IOpenedFilesMonitor openedFilesMonitor, Action continueAction): base(openedFilesMonitor, continueAction)
        {
        }

        /// <summary>
        /// Unlike the quitting variant, this title is used as stored, with no formatting.
        /// </summary>
        public override string Title => Resources.OpenFilesDialogReconnectCaption;

        public override string ForceActionCaption => Resources.OpenFilesDialogReconnectForceAction;
    }
}
