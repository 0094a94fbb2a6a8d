/*
 * Open-files panel shown before the application quits. The title includes the product name and the
 * force button uses the close caption. Refreshing the list, continuing automatically and forcing
 * all come from the base class, which runs the caller's continue action.
 */
using System;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Dialogs.OpenFilesPanel
{
    internal class QuitingOpenFilesPanelViewModel : OpenFilesPanelViewModelBase
    {
        public QuitingOpenFilesPanelViewModel(IOpenedFilesMonitor openedFilesMonitor, Action continueAction)
            : base(openedFilesMonitor, continueAction)
        {
        }

        public override string Title
        {
            get { return string.Format(Resources.OpenFilesDialogCloseCaption, SpecialDirectoryProvider.ProductName); }
        }

        protected override string ForceActionCaption
        {
            get { return Resources.OpenFilesDialogCloseForceAction; }
        }
    }
}
