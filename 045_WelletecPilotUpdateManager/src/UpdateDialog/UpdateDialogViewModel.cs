/*
 * Immutable data for the update dialog: the text to show and the command run when the user chooses
 * to restart.
 */
using Welletec.Pilot.VisualElements.Tools;
using System.Windows.Input;

namespace Welletec.Pilot.UpdateManager.UpdateDialog
{
    public class UpdateDialogViewModel : PropertyChangedBase
    {
        public string Message { get; private set; }

        public string Title { get; private set; }

        public ICommand RestartClientCommand { get; private set; }

        public UpdateDialogViewModel(string message, string title, ICommand restartClientCommand)
        {
            Message = message;
            Title = title;
            RestartClientCommand = restartClientCommand;
        }
    }
}
