/*
 * Extends ICommand with a RaiseCanExecuteChanged method that callers can invoke directly.
 */
namespace Welletec.Pilot.PDF2XPS.Commands
{
    public interface IRaiseCanExecuteChangedCommand : System.Windows.Input.ICommand
    {
        void RaiseCanExecuteChanged();
    }
}
