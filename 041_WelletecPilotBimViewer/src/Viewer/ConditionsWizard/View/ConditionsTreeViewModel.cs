/*
 * Backs one conditions tree on an export tab by wrapping a single root item and filling a toolbar
 * with four buttons. Select all, deselect all, collapse all and expand all each forward to the
 * matching method on the root item. The toolbar collection is filled once, in the constructor, and
 * exposed as ToolbarItems.
 */
using System.Collections.ObjectModel;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;
using Welletec.Pilot.BimViewer.Controls.Themes;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.Theme.Controls;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.View
{
    public class ConditionsTreeViewModel : PropertyChangedBase
    {
        private readonly DelegateCommand _selectAllCommand;
        private readonly DelegateCommand _unselectAllCommand;
        private readonly DelegateCommand _collapseAllCommand;
        private readonly DelegateCommand _expandAllCommand;

        public IExportConditionItem ConditionsRootItem { get; }

        public ObservableCollection<IToolbarItem> ToolbarItems { get; } = new ObservableCollection<IToolbarItem>();
       

        public ConditionsTreeViewModel(IExportConditionItem conditionsRootItem) 
        {
            ConditionsRootItem = conditionsRootItem;
            _selectAllCommand = new DelegateCommand(SelectAll);
            _unselectAllCommand = new DelegateCommand(UnselectAll);
            _collapseAllCommand = new DelegateCommand(CollapseAll);
            _expandAllCommand = new DelegateCommand(ExpandAll);
            // Runs after the four commands exist; calling it earlier would give the buttons null
            // commands.
            InitToolbar();
        }

        private void InitToolbar()
        {
            // Cleared first so that a repeated call would not add the buttons twice.
            ToolbarItems.Clear();
            var builder = new ToolbarBuilder(ToolbarItems);
            // Each button gets a string id, an icon, a localized header and its command;
            // WithShowCaption(false) is set on all four.
            builder.AddButtonItem("tbiSelectAll").WithIcon(Icons.Instance.SelectAllConditions).WithHeader(Resources.SelectAll).WithCommand(_selectAllCommand).WithShowCaption(false);
            builder.AddButtonItem("tbiDeselectAll").WithIcon(Icons.Instance.DeselectAllConditions).WithHeader(Resources.DeselectAll).WithCommand(_unselectAllCommand).WithShowCaption(false);
            builder.AddButtonItem("tbiCollapseAll").WithIcon(Icons.Instance.CollapseConditions).WithHeader(Resources.CollapseAll).WithCommand(_collapseAllCommand).WithShowCaption(false);
            builder.AddButtonItem("tbiExpandAll").WithIcon(Icons.Instance.ExpandConditions).WithHeader(Resources.ExpandAll).WithCommand(_expandAllCommand).WithShowCaption(false);
        }

        private void SelectAll()
        {
            // The flag passed to the root is true here and false in UnselectAll; the root decides
            // which items it changes.
            ConditionsRootItem.ChangeSelectionStatusForAll(true);
        }

        private void UnselectAll()
        {
            ConditionsRootItem.ChangeSelectionStatusForAll(false);
        }
        private void CollapseAll()
        {
            ConditionsRootItem.CollapseAll();
        }
        private void ExpandAll()
        {
            ConditionsRootItem.ExpandAll();
        }
    }
}
