/*
 * Builds the grid context menu for user states from the UserStatesViewModel attached to the target
 * element. When the restore command can run, the menu offers only Restore; otherwise it offers
 * Edit and Delete with a separator between them.
 */
using System.Windows;
using Welletec.Pilot.MyAdmin.Properties;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStates
{
    class UserStatesContextMenuDirector : ContextMenuDirectorBase
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.RegisterAttached("ViewModel", typeof(UserStatesViewModel), typeof(UserStatesContextMenuDirector), new PropertyMetadata(default(UserStatesViewModel)));

        public static void SetViewModel(DependencyObject element, UserStatesViewModel value)
        {
            element.SetValue(ViewModelProperty, value);
        }

        protected internal override void Construct(IContextMenuBuilder contextMenu, FrameworkElement target)
        {
            // The ViewModel attached property must be set on the target, because a missing value
            // gives null and the next line then throws NullReferenceException.
            var viewModel = GetViewModel(target);

            if (viewModel.RestoreCommand.CanExecute())
            {
                contextMenu.AddItem("miRestore").WithCommand(viewModel.RestoreCommand);
            }
            else
            {
                contextMenu.AddItem("miEdit").WithCommand(viewModel.EditCommand);
                contextMenu.AddSeparator();
                contextMenu.AddItem("miDelete").WithCommand(viewModel.DeleteCommand);
            }
        }

        public static UserStatesViewModel GetViewModel(DependencyObject element)
        {
            return (UserStatesViewModel)element.GetValue(ViewModelProperty);
        }

        public override string MenuName => "AUIDStatesGridMenu";
    }
}
