/*
 * Code-behind for the page editing list. It copies the list's selected pages into the view model.
 * Once the list has loaded, it also handles the view model's go-to-page requests by scrolling to
 * the page and selecting it.
 */
using System.Linq;
using System.Windows.Controls;

namespace Welletec.Pilot.XpsMerger
{
    /// <summary>
    /// Interaction logic for EditPagesView.xaml
    /// </summary>
    public partial class EditPagesView
    {
        public EditPagesView()
        {
            InitializeComponent();
        }

        public EditPagesViewModel ViewModel { get { return DataContext as EditPagesViewModel; } }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            // Items are cast to IPageInfo, so the list must hold IPageInfo items or the cast
            // throws.
            var pages = pageListView.SelectedItems.Cast<XpsRender.Merger.IPageInfo>().ToList();

            ViewModel.SelectedPages = pages;
        }

        private void GoToPage(int pageNumber)
        {
            // Page numbers are 1-based: with 5 items, only 1 to 5 are accepted, and page 3 maps to
            // item index 2.
            if (pageNumber < 1 || pageNumber > pageListView.Items.Count)
            {
                return;
            }

            pageListView.ScrollIntoView(pageListView.Items.GetItemAt(pageNumber - 1));

            pageListView.SelectedIndex = pageNumber - 1;
        }

        private void PageListView_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel.GoToPageRaised += OnGoToPageRaised;
        }

        private void OnGoToPageRaised(object sender, GoToPageEventArgs e)
        {
            GoToPage(e.PageNumber);
        }
    }
}
