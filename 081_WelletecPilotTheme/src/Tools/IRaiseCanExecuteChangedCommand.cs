using System.Windows.Input;

namespace Welletec.Pilot.Theme.Tools
{
    /// <summary>
    /// A command whose owner tells the bound controls to ask CanExecute again.
    /// </summary>
    public interface IRaiseCanExecuteChangedCommand : ICommand
    {
        void RaiseCanExecuteChanged();
    }
}
