/*
 * Code-behind for a dialog window that, once loaded, puts keyboard focus on the objects tree; the
 * Loaded handler unsubscribes itself, so this happens only on the first load.
 */
using Welletec.Pilot.Theme.Controls;
using System.Windows;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.Dialogs
{
  /// <summary>
  /// Interaction logic for SearchSetSelectionDialog.xaml
  /// </summary>
  public partial class SearchSetSelectionDialog : DialogWindow
  {
    public SearchSetSelectionDialog()
    {
      InitializeComponent();
      Loaded += ObjectSelectionDialog_Loaded;
    }
    
    private void ObjectSelectionDialog_Loaded(object sender, RoutedEventArgs e)
    {
      Loaded -= ObjectSelectionDialog_Loaded;
      objectsTree.Focus();
    }
  }
}
