/*
 * Toggle command tied to one MarkupCommandType; RaiseCanExecuteChanged lets bound WPF controls
 * requery whether it may run.
 */
using System.Windows.Input;
using Welletec.Pilot.VisualElements.Tools.Commands;

namespace Welletec.Pilot.XpsRender.Annotations.InlineObjectCard
{
    public interface IMarkupTypeToggleCommand : IToggleDelegateCommand, ICommand
    {
        MarkupCommandType MarkupType { get; }

        void RaiseCanExecuteChanged();
    }
}
