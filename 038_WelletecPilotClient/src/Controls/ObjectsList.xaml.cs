/*
 * Code-behind for a list of nodes. It rebuilds the context menu through the view model each time
 * the menu opens. A double-click, or a single click on an element marked as an accelerator, is
 * turned into OnItemDoubleClick for the node under the pointer. Selection changes are forwarded to
 * the view model, and keyboard focus is moved onto the selected row after the list settles.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Properties;
using Welletec.Pilot.VisualElements.Tools.Behaviors;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Client.Controls
{
	/// <summary>
	/// Interaction logic for ObjectsList.xaml
	/// </summary>
	public partial class ObjectsList : UserControl
	{
		public ObjectsList()
		{			
			InitializeComponent();
		}

		public ObjectsListViewModel ViewModel
		{
			get { return DataContext as ObjectsListViewModel; }
		}

		/// <summary>
		/// The menu is cleared on every opening so the view model builds it from scratch.
		/// NoItemsText covers the case where no commands are added.
		/// </summary>
		private void OnListContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			var contextMenu = ((FrameworkElement)sender).ContextMenu;
			contextMenu.SetValue(ContextMenuEx.NoItemsTextProperty, Welletec.Pilot.VisualElements.Properties.Resources.NoCommandsToDisplay);

			var menu = new ContextMenuBuilder(contextMenu.Items);
			menu.Clear();
			ViewModel.BuildContextMenu(menu);
		}

		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{			
			var origSource = e.OriginalSource as FrameworkElement;
			if (origSource == null)
				return;

			// The inhibitor is checked first, so it overrides an accelerator on the same element.
			if ((bool)origSource.GetValue(DoubleClickBehavior.IsInhibitorProperty))
				return;

			if (e.ClickCount != 2 &&
				!(bool)origSource.GetValue(DoubleClickBehavior.IsAcceleratorProperty))
				return;

			if (e.RightButton == MouseButtonState.Pressed)
				return;

			// Only clicks inside a ListBoxItem whose DataContext is a NodeViewModel count. The
			// event is not marked handled, so normal list handling still follows.
			var item = LayoutHelper.FindParent<ListBoxItem>(origSource);
			var node = (item != null) ? item.DataContext as NodeViewModel : null;

			if (node == null) return;

			ViewModel.OnItemDoubleClick(node);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Removing the handler before adding it keeps a repeated Loaded event from attaching
			// it twice.
			lv.SelectionChanged -= ListViewSelectionChanged;
			lv.SelectionChanged += ListViewSelectionChanged;
		}

		private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// This runs at Background priority so containers exist before it does. It returns
			// early when nothing is selected, several items are selected, or focus is already
			// inside the list. ContainerFromIndex returns null for a row without a container.
			Dispatcher.RunAsync(() =>
			{
				if (lv.SelectedIndex == -1 || lv.SelectedItems.Count > 1 || lv.IsKeyboardFocusWithin)
					return;

				var selectedListBoxItem = (FrameworkElement)lv.ItemContainerGenerator.ContainerFromIndex(lv.SelectedIndex);
				if (selectedListBoxItem != null && !selectedListBoxItem.IsFocused)
				{
					Dispatcher.RunAsync(() => ObjectsListSelectionBehavior.TrySetFocus(selectedListBoxItem), DispatcherPriority.Normal);
				}
			}, DispatcherPriority.Background);
		}


		private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ViewModel?.SetSelectedNodes(lv.SelectedItems);
		}
	}


}
