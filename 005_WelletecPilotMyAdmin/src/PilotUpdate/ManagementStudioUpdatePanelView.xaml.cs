/*
 * Exposes the update panel's view model as a WPF dependency property. Whenever that property
 * changes, the new value becomes the DataContext of the XAML element named layoutRoot, so bindings
 * inside the panel follow whatever view model is set from outside. The control's own DataContext
 * is left as it was.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.MyAdmin.PilotUpdate
{
    /// <summary>
    /// Interaction logic for ManagementStudioUpdatePanelView.xaml
    /// </summary>
    public partial class ManagementStudioUpdatePanelView : UserControl
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(
                "ViewModel",
                typeof(ManagementStudioUpdatePanelViewModel),
                typeof(ManagementStudioUpdatePanelView),
                new PropertyMetadata(null, OnViewModelChanged));

        public ManagementStudioUpdatePanelView()
        {
            InitializeComponent();
        }

        public ManagementStudioUpdatePanelViewModel ViewModel
        {
            get { return (ManagementStudioUpdatePanelViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Runs on every change of ViewModel, including a change back to null, which clears
        /// layoutRoot's DataContext.
        /// </summary>
        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ManagementStudioUpdatePanelView)d).layoutRoot.DataContext = e.NewValue;
        }
    }
}
