/*
 * Dialog wording for the case where the application is quitting while files are still open.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.ThreeDStorageLinux.Properties;
using Welletec.Pilot.VirtualFileSystem;
using System;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.OpenFilePanel.ViewModels
{
    public class QuitingOpenFilesPanelViewModel: OpenFilesPanelViewModel
    {
        public QuitingOpenFilesPanelViewModel(IOpenedFilesMonitor openedFilesMonitor, Action continueAction): base(openedFilesMonitor, continueAction)
        {
        }

        /// <summary>
        /// The caption resource is formatted with the product name as its only argument.
        /// </summary>
        public override string Title => string.Format(Resources.OpenFilesDialogCloseCaption, SpecialDirectoryProvider.ProductName);

        public override string ForceActionCaption => Resources.OpenFilesDialogCloseForceAction;
    }
}
