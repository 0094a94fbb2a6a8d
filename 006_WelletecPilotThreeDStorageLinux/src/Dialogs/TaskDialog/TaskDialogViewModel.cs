using Welletec.Pilot.ThreeDStorageLinux.ViewModels;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.TaskDialog
{
    /// <summary>
    /// What the task dialog (TaskDialogView) shows: its title and the text beneath it, which the
    /// view's command link template binds.
    /// </summary>
    public class TaskDialogViewModel : ViewModelBase
    {
        public TaskDialogViewModel(string title, string subtitle)
        {
            Title = title;
            Subtitle = subtitle;
        }

        public string Title { get; }
        public string Subtitle { get; }
    }
}
