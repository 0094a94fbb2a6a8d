using Welletec.Pilot.VirtualFileSystem.GroupOperations;

namespace Welletec.Pilot.Client.Dialogs.TaskDialog
{
    /// <summary>
    /// Per-item confirmation dialog of a batch operation with the given texts: continue or skip
    /// the item (for all items when chosen); the choice goes to the token once the window closes.
    /// </summary>
    public class TaskDialogViewModel : TaskDialogViewModelBase
    {
        public TaskDialogViewModel(string fileName, IValidationCompleteToken validationCompleteToken, TaskDialogTitlesInfo titlesInfo)
            : base(fileName, validationCompleteToken)
        {
            TitlesInfo = titlesInfo;
        }

        /// <summary>
        /// The texts the dialog shows.
        /// </summary>
        public TaskDialogTitlesInfo TitlesInfo { get; }
    }
}
