/*
 * Code-behind for the pages list that copies the selected items, cast to IPageInfo, into the view
 * model whenever the selection changes.
 */
using System.Linq;
using System.Windows.Controls;

namespace Welletec.Pilot.XpsMerger
{
    /// <summary>
    /// Interaction logic for PagesView.xaml
    /// </summary>
    public partial class PagesView
    {
        public PagesView()
        {
            InitializeComponent();
        }

        public PagesViewModel ViewModel { get { return DataContext as PagesViewModel; } }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes that occur before a PagesViewModel is the DataContext are ignored.
            if (ViewModel == null)
            {
                return;
            }

            var pages = pageListView.SelectedItems.Cast<XpsRender.Merger.IPageInfo>().ToList();

            ViewModel.SelectedPages = pages;
        }
    }
}
