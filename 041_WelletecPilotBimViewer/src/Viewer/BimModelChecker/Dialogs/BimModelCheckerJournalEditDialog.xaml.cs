using System.Linq;
using System.Windows.Controls;
using Welletec.Pilot.BimViewer.Controls.Dialogs;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Dialogs
{
    public partial class BimModelCheckerJournalEditDialog : BimPureWindow
    {
        /// <summary>
        /// Code-behind loads the XAML layout and hands the check tree's selected items to the journal.
        /// </summary>
        public BimModelCheckerJournalEditDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The journal's delete command removes its SelectedSchemaItems, which only the tree knows.
        /// </summary>
        private void OnSchemaItemsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is BimModelCheckerJournal journal)
                journal.SelectedSchemaItems = ((ListBox)sender).SelectedItems.OfType<BimModelCheckerTreeItemBase>().ToList();
        }
    }
}
