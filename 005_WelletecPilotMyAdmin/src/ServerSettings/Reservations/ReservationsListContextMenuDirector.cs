/*
 * Builds the context menu for the reservations list from a view model attached to the target
 * element. The view model is stored through the attached ViewModel property and read back in
 * Construct. Construct then binds the create, delete and replace menu items to the add, delete and
 * edit reservation commands.
 */
using System.Windows;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.ServerSettings.Reservations
{
    internal class ReservationsListContextMenuDirector : ContextMenuDirectorBase
    {
        /// <summary>
        /// The default value is null until SetViewModel is called on the element.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.RegisterAttached("ViewModel", typeof(ReservationListSettingsViewModel), typeof(ReservationsListContextMenuDirector), new PropertyMetadata(null));
 
        public static void SetViewModel(DependencyObject element, ReservationListSettingsViewModel value)
        {
            element.SetValue(ViewModelProperty, value);
        }

        public static ReservationListSettingsViewModel GetViewModel(DependencyObject element)
        {
            return (ReservationListSettingsViewModel)element.GetValue(ViewModelProperty);
        }

        protected internal override void Construct(IContextMenuBuilder contextMenu, FrameworkElement target)
        {
            // A target without an attached view model yields null, and the command lookups below
            // then throw.
            var viewModel = GetViewModel(target);
            contextMenu.AddItem("miCreate").WithCommand(viewModel.AddReservationCommand);
            contextMenu.AddItem("miDelete").WithCommand(viewModel.DeleteReservationCommand);
            // The item keyed miReplace runs the edit command in this menu.
            contextMenu.AddItem("miReplace").WithCommand(viewModel.EditReservationCommand);
        }
    }
}
