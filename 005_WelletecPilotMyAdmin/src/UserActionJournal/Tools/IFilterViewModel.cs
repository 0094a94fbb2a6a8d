/*
 * Filter view model with an ApplyCommand, settable open and enabled flags, a get-only
 * IsFilterEnabledAndHasValue, and observable FilterCommands.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Welletec.Pilot.MyAdmin.UserActionJournal.Tools
{
    public interface IFilterViewModel
    {
        ICommand ApplyCommand { get; }
        bool IsOpen { get; set; }
        bool IsFilterEnabled { get; set; }
        bool IsFilterEnabledAndHasValue { get; }
        ObservableCollection<ICommand> FilterCommands { get; }
    }
}
