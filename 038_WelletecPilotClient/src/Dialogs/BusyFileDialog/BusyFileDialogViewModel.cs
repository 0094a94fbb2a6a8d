using Welletec.Pilot.Client.Dialogs.TaskDialog;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;

namespace Welletec.Pilot.Client.Dialogs.BusyFileDialog
{
    /// <summary>
    /// Warns that a drive file is open in another program (its full path); the choice, continue
    /// or skip the file, goes to the token once the window closes, as in the other task dialogs.
    /// </summary>
    public class BusyFileDialogViewModel : TaskDialogViewModelBase
    {
        public BusyFileDialogViewModel(string filePath, IValidationCompleteToken validationCompleteToken)
            : base(filePath, validationCompleteToken)
        {
        }
    }
}
