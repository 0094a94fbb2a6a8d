/*
 * Attached properties that change how list view items react to a right-button press. When Enable
 * is set on an item, a press on an unselected item clears the parent list view's selection,
 * re-raises the press as a plain mouse-down on the list view, and marks the original press
 * handled. Presses on elements flagged as selection targets, directly or by inheritance, keep the
 * default behavior.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Controls.ListView
{
    class SelectiveRightClick
    {
        public static readonly DependencyProperty EnableProperty = DependencyProperty.RegisterAttached(
            "Enable",
            typeof(bool),
            typeof(SelectiveRightClick),
            new PropertyMetadata(false, Enable));

        /// <summary>
        /// Inherits lets a flag set on a container reach its descendants, so the element directly
        /// under the pointer reads it without walking up the tree.
        /// </summary>
        public static readonly DependencyProperty IsSelectionTargetProperty = DependencyProperty.RegisterAttached(
            "IsSelectionTarget",
            typeof(bool),
            typeof(SelectiveRightClick),
            new FrameworkPropertyMetadata(false) { Inherits = true });

        public static void SetIsSelectionTarget(UIElement element, bool value)
        {
            element.SetValue(IsSelectionTargetProperty, value);
        }

        public static bool GetIsSelectionTarget(UIElement element)
        {
            return (bool)element.GetValue(IsSelectionTargetProperty);
        }

        public static void SetEnable(UIElement element, bool value)
        {
            element.SetValue(EnableProperty, value);
        }

        public static bool GetEnable(UIElement element)
        {
            return (bool)element.GetValue(EnableProperty);
        }

        private static void Enable(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The cast requires Enable to be set only on ListViewItem elements.
            var item = (ListViewItem)sender;
            item.PreviewMouseRightButtonDown += PreviewMouseRightButtonDown;
        }

        private static void PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var item = (ListViewItem)sender;
            // Presses on an item that is already selected keep the default handling, so the
            // existing selection stays.
            if (item.IsSelected) return;
            var dependency = e.OriginalSource as DependencyObject;
            // A press on a flagged element, or one whose source is not a DependencyObject, falls
            // through to the item's normal selection.
            if (dependency == null || dependency.GetValue(IsSelectionTargetProperty) is true) return;
            var listView = LayoutHelper.FindParent<System.Windows.Controls.ListView>(item);
            if (listView == null) return;
            listView.UnselectAll();
            listView.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, 1, MouseButton.Right)
            {
                RoutedEvent = Mouse.MouseDownEvent,
                Source = listView
            });

            // Marking the press handled keeps the item from selecting itself.
            e.Handled = true;
        }
    }
}
