/*
 * Lists the files still open on a mounted object before it is unmounted, then reports the user's
 * decision through a validation token. It passes an empty continue action to the base, so forcing,
 * or the base's automatic continue after the list empties, only closes the view with true.
 * RaiseValidationCompleted, which the close behaviour calls when the window closes and this model
 * is the DataContext, turns that result into Accept or SkipItem.
 */
using Welletec.Pilot.Client.Dialogs.TaskDialog.ViewModels;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Dialogs.OpenFilesPanel
{
    internal class MountedObectOpenFilesPanelViewModel : OpenFilesPanelViewModelBase, IRaiseValidationCompleted
    {
        private readonly string _objectName;
        private readonly IValidationCompleteToken _validationCompleteToken;

        public MountedObectOpenFilesPanelViewModel(IOpenedFilesMonitor openedFilesMonitor, string objectName, IValidationCompleteToken validationCompleteToken)
            : base(openedFilesMonitor, () => { })
        {
            _objectName = objectName;
            _validationCompleteToken = validationCompleteToken;
        }

        public override string Title
        {
            // Puts the object name into the unmount title resource.
            get { return string.Format(Resources.OpenFilesDialogUnmountTitle, _objectName); }
        }

        protected override string ForceActionCaption
        {
            get { return Resources.OpenFilesDialogUnmountForceAction; }
        }

        public void RaiseValidationCompleted()
        {
            // Only a true CloseResult counts as Accept. False or null, meaning cancelled or
            // closed, gives SkipItem.
            _validationCompleteToken.RaiseValidationCompleted(CloseResult != null && CloseResult.Value ? TaskValidationAction.Accept : TaskValidationAction.SkipItem);
        }
    }
}
