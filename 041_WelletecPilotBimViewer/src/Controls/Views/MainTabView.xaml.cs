using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectProperties;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Controls.Views
{
    /// <summary>
    /// A viewer tab's page: the render view of its view model.
    /// </summary>
    public partial class MainTabView : UserControl
    {
        public MainTabView()
        {
            InitializeComponent();
        }

        public MainTabViewModel MainTabViewModel
        {
            get => DataContext as MainTabViewModel;
            set => DataContext = value;
        }

        /// <summary>
        /// The object info panel's relations list: its selection is the relations tab's SelectedRelations, whose
        /// commands are then re-evaluated.
        /// </summary>
        private void OnRelationsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != sender || !((sender as FrameworkElement)?.DataContext is IRelationsViewModel relations))
                return;
            foreach (var item in e.RemovedItems)
                relations.SelectedRelations.Remove(item);
            foreach (var item in e.AddedItems)
                relations.SelectedRelations.Add(item);
            (relations.NavigateToCommand as DelegateCommand)?.RaiseCanExecuteChanged();
            (relations.RemoveRelationCommand as DelegateCommand)?.RaiseCanExecuteChanged();
        }
    }
}
