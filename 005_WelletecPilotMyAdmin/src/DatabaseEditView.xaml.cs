/*
 * Code-behind for a database edit view. Assigning its ViewModel dependency property also sets
 * DataContext, so XAML bindings resolve against the assigned view model.
 */
using System.Windows;

namespace Welletec.Pilot.MyAdmin
{
    public partial class DatabaseEditView
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(DatabaseEditViewModelBase), typeof(DatabaseEditView), new PropertyMetadata(null, OnViewModelChanged));

        public DatabaseEditViewModelBase ViewModel
        {
            get => (DatabaseEditViewModelBase) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public DatabaseEditView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every change of ViewModel, so setting it to null also clears DataContext.
        /// </summary>
        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DatabaseEditView)d).DataContext = e.NewValue;
        }
    }
}
