/*
 * A WPF user control that shows the reservation edit form. Whatever is assigned to its ViewModel
 * dependency property also becomes the control's DataContext, so the bindings in its markup
 * resolve against that view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// Interaction logic for ReservationEditView.xaml
    /// </summary>
    public partial class ReservationEditView : UserControl
    {
        public ReservationEditView()
        {
            InitializeComponent();
        }

        internal ReservationEditViewModel ViewModel
        {
            get => (ReservationEditViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(ReservationEditViewModel), typeof(ReservationEditView), new PropertyMetadata(null, OnViewModelChanged));

        /// <summary>
        /// This runs on each change of ViewModel, so setting it back to null also clears the
        /// DataContext.
        /// </summary>
        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ReservationEditView) d).DataContext = e.NewValue;
        }
    }
}
