/*
 * Builds the context menu for the license list from a view model attached to the target element.
 * Code or XAML stores the view model through the attached ViewModel property. Construct reads it
 * back from that element and binds three menu items to its install, delete and replace commands.
 */
using System.Windows;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.ServerSettings.License
{
    internal class LicenseListContextMenuDirector : ContextMenuDirectorBase
    {
        /// <summary>
        /// The default is null, so an element that never had SetViewModel called reads back null.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.RegisterAttached(
            "ViewModel",
            typeof(LicenseListViewModel),
            typeof(LicenseListContextMenuDirector),
            new PropertyMetadata(null));

        public static void SetViewModel(DependencyObject element, LicenseListViewModel value)
        {
            element.SetValue(ViewModelProperty, value);
        }

        public static LicenseListViewModel GetViewModel(DependencyObject element)
        {
            return (LicenseListViewModel)element.GetValue(ViewModelProperty);
        }

        protected internal override void Construct(IContextMenuBuilder contextMenu, FrameworkElement target)
        {
            // The view model must already be attached to the target, because a null value makes
            // the command lookups below throw.
            var viewModel = GetViewModel(target);
            contextMenu.AddItem("miCreate").WithCommand(viewModel.InstallLicenseCommand);
            contextMenu.AddItem("miDelete").WithCommand(viewModel.DeleteLicenseCommand);
            contextMenu.AddItem("miReplace").WithCommand(viewModel.ReplaceLicenseCommand);
        }
    }
}
