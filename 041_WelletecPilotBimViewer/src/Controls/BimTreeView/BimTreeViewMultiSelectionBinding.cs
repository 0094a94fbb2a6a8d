/*
 * Attached properties that keep a BimTreeView's selection and a bound view-model collection in
 * step in both directions. Setting Enable on a BimTreeView subscribes to its SelectionManager's
 * SelectedItemsChanged event, which copies the manager's selection into SelectedItems. A change of
 * ViewModelSelectedItems pushes the new collection into the manager and scrolls its last node into
 * view. SelfTriggered is set around each write so the change it causes in the other direction is
 * ignored rather than echoed back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Welletec.Pilot.BimViewer.Controls.BimTreeView
{
    public class BimTreeViewMultiSelectionBinding
    {
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.RegisterAttached(
            "SelectedItems",
            typeof(object),
            typeof(BimTreeViewMultiSelectionBinding),
            new PropertyMetadata(null));

        /// <summary>
        /// Declared as ICollection, but ViewModelSelectedItemsChanged acts only on values that are
        /// also IReadOnlyCollection&lt;ISelectableTreeNode&gt;; null and any other value are
        /// ignored.
        /// </summary>
        public static readonly DependencyProperty ViewModelSelectedItemsProperty =
            DependencyProperty.RegisterAttached("ViewModelSelectedItems", typeof(ICollection),
                typeof(BimTreeViewMultiSelectionBinding),
                new PropertyMetadata(null, ViewModelSelectedItemsChanged));

        public static readonly DependencyProperty EnableProperty = DependencyProperty.RegisterAttached(
            "Enable",
            typeof(bool),
            typeof(BimTreeViewMultiSelectionBinding),
            new PropertyMetadata(false, Enable));

        /// <summary>
        /// Re-entrancy guard stored on the element itself, so each tree is guarded separately; it
        /// is true only while one of this class's handlers is writing.
        /// </summary>
        public static readonly DependencyProperty SelfTriggeredProperty = DependencyProperty.RegisterAttached(
            "SelfTriggered",
            typeof(bool),
            typeof(BimTreeViewMultiSelectionBinding),
            new PropertyMetadata(false));

        public static void SetSelfTriggered(DependencyObject element, bool value)
        {
            element.SetValue(SelfTriggeredProperty, value);
        }

        public static bool GetSelfTriggered(DependencyObject element)
        {
            return (bool)element.GetValue(SelfTriggeredProperty);
        }

        public static void SetSelectedItems(DependencyObject obj, object value)
        {
            obj.SetValue(SelectedItemsProperty, value);
        }

        public static object GetSelectedItems(DependencyObject obj)
        {
            return obj.GetValue(SelectedItemsProperty);
        }

        public static void SetEnable(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableProperty, value);
        }

        public static bool GetEnable(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableProperty);
        }

        public static void SetViewModelSelectedItems(DependencyObject element, ICollection value)
        {
            element.SetValue(ViewModelSelectedItemsProperty, value);
        }

        public static ICollection GetViewModelSelectedItems(DependencyObject element)
        {
            return (ICollection) element.GetValue(ViewModelSelectedItemsProperty);
        }

        /// <summary>
        /// Only BimTreeView hosts are wired, and on other elements the property has no effect.
        /// Property-changed callbacks run only when the value actually changes, so setting true
        /// twice does not add the handler twice.
        /// </summary>
        private static void Enable(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is BimTreeView bimTreeView)
            {
                if ((bool)e.NewValue)
                    bimTreeView.SelectionManager.SelectedItemsChanged += BimTreeViewSelectionChanged;
                else
                    bimTreeView.SelectionManager.SelectedItemsChanged -= BimTreeViewSelectionChanged;
            }
        }

        private static void BimTreeViewSelectionChanged(object sender, EventArgs e)
        {
            var selectionManager = (SelectionManager)sender;
            var bimTreeView = selectionManager.TreeView;
            // When the manager's change came from ViewModelSelectedItemsChanged, SelfTriggered is
            // already true and the selection is not copied back.
            var selfTriggered = (bool)bimTreeView.GetValue(SelfTriggeredProperty);
            if (selfTriggered)
                return;
            bimTreeView.SetValue(SelfTriggeredProperty, true);
            // The manager's own live set is stored here, not a copy.
            bimTreeView.SetValue(SelectedItemsProperty, selectionManager.SelectedItems);
            bimTreeView.SetValue(SelfTriggeredProperty, false);
        }

        private static void ViewModelSelectedItemsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var fe = sender as FrameworkElement;
            var enableMultiSelectionBinding = fe != null && (bool)fe.GetValue(EnableProperty);
            var selfTriggered = fe != null && (bool)fe.GetValue(SelfTriggeredProperty);
            // Skipped when the sender is not a FrameworkElement, when Enable is off, or while a
            // write by this class is in progress.
            if (!enableMultiSelectionBinding || selfTriggered)
                return;
            var newSelectedItems = e.NewValue as IReadOnlyCollection<ISelectableTreeNode>;
            if (newSelectedItems == null)
                return;

            fe.SetValue(SelfTriggeredProperty, true);
            if (fe is BimTreeView bimTreeView)
            {
                // Setting SelectedItems runs a bulk selection that raises SelectedItemsChanged
                // once when it ends. SelfTriggered is still true at that point, so
                // BimTreeViewSelectionChanged returns without writing back.
                bimTreeView.SelectionManager.SelectedItems = newSelectedItems;
                // The last node in the collection's enumeration order is scrolled into view; an
                // empty collection clears the selection without scrolling.
                if (newSelectedItems.Any())
                    bimTreeView.ScrollIntoView(newSelectedItems.Last());
            }

            fe.SetValue(SelfTriggeredProperty, false);
        }
    }
}
