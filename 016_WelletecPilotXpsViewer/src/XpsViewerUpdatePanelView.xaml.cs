/*
 * A WPF user control for the update panel that receives its view model through the ViewModel
 * dependency property. On each change, the new value is copied into layoutRoot's DataContext, so
 * the bindings inside the panel resolve against that view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.XpsViewer
{
    public partial class XpsViewerUpdatePanelView : UserControl
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), 
            typeof(XpsViewerUpdatePanelViewModel), 
            typeof(XpsViewerUpdatePanelView),
            new PropertyMetadata(null, OnViewModelChanged)
            );

        /// <summary>
        /// Sets DataContext on layoutRoot rather than on the control itself, so the control's own
        /// DataContext stays inherited and ViewModel can still be bound from the parent. WPF raises
        /// this callback only when the value actually changes.
        /// </summary>
        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((XpsViewerUpdatePanelView) d).layoutRoot.DataContext = e.NewValue;
        }

        public XpsViewerUpdatePanelView()
        {
            InitializeComponent();
        }

        public XpsViewerUpdatePanelViewModel ViewModel
        {
            // Keep the wrapper limited to GetValue and SetValue, because XAML bindings set the
            // property directly and bypass any extra logic placed here.
            get => (XpsViewerUpdatePanelViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
    }
}
