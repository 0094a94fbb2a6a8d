/*
 * A command with a checked state; it raises IsCheckedChanged and exposes whether a state change is
 * in progress.
 */
using System.Windows.Input;

namespace Welletec.Pilot.BimViewer.Controls.Tools.Commands
{
    public interface IToggleDelegateCommand : ICommand
    {
        event System.EventHandler IsCheckedChanged;

        bool IsChecked { get; set; }
        bool IsCheckedChanging { get; }
    }
}
