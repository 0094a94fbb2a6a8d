/*
 * Builds the context menu for remarks from commands exposed by an IRemarkCommandsSource attached
 * to the target element. The ViewModel attached property carries that source. The FrameworkElement
 * overload reads it and calls the second overload, which adds four fixed items and then one item
 * for each available state transition command. A separator is added before those items only when
 * at least one such command exists.
 */
using Welletec.Pilot.BimViewer.Controls.Tools.ContextMenu;
using Welletec.Prism.Commands;
using System.Linq;
using System.Windows;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters
{
    public class RemarksListContextMenuDirector : ContextMenuDirectorBase
    {
        /// <summary>
        /// Registered as an attached property so the command source can be set on whichever element
        /// the menu is opened for.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
                DependencyProperty.RegisterAttached("ViewModel", typeof(IRemarkCommandsSource),
                                        typeof(RemarksListContextMenuDirector));

        public static void SetViewModel(DependencyObject element, IRemarkCommandsSource value)
        {
            element.SetValue(ViewModelProperty, value);
        }

        public static IRemarkCommandsSource GetViewModel(DependencyObject element)
        {
            return (IRemarkCommandsSource)element.GetValue(ViewModelProperty);
        }

        public override string MenuName => "AUIDRemarksListContextMenu";

        protected internal override void Construct(IContextMenuBuilder contextMenu, FrameworkElement target)
        {
            var viewModel = GetViewModel(target);
            Construct(contextMenu, viewModel);
        }

        protected internal void Construct(IContextMenuBuilder contextMenu, IRemarkCommandsSource viewModel)
        {
            contextMenu.AddItem("miGoToEditMode").WithCommand(viewModel.GoToEditModeCommand);
            contextMenu.AddItem("miUpdateRemarkViewPoint").WithCommand(viewModel.UpdateRemarkViewPointCommand);
            contextMenu.AddItem("miCopy").WithCommand(viewModel.CopyLinkCommand);
            contextMenu.AddItem("miShowSharingSettings").WithCommand(viewModel.ShowSharingSettingsCommand);

            var commands = viewModel.GetAvailableStateTransitionCommands();
            if (commands.Any())
            {
                contextMenu.AddSeparator();
                // Each command is cast to DelegateCommand, and its Uid forms the item id; for
                // example, Uid X gives the item miStateTransitionToX.
                foreach (DelegateCommand command in commands)
                {
                    contextMenu.AddItem("miStateTransitionTo" + command.Uid).WithCommand(command);
                }
            }
        }
    }
}
