/*
 * Turns a Button into an opener for a ListBoxItem's context menu. Setting Target to the item
 * replaces the button's Command. The new command selects only that item in its parent ListBox,
 * then opens the item's ContextMenu using the item's DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Theme.Tools;
using System.Windows.Threading;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public class ShowContextMenuCommand
    {
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.RegisterAttached ("Target", typeof (FrameworkElement), typeof (ShowContextMenuCommand), 
                new PropertyMetadata (null, TargetChanged));

        public static void SetTarget (DependencyObject element, FrameworkElement value)
        {
            element.SetValue (TargetProperty, value);
        }
        public static FrameworkElement GetTarget (DependencyObject element)
        {
            return (FrameworkElement)element.GetValue (TargetProperty);
        }

        /// <summary>
        /// Only a Button sender with a ListBoxItem target is wired. Any other combination,
        /// including clearing Target, leaves the button's existing Command as it was.
        /// </summary>
        private static void TargetChanged (DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var target = sender as Button;
            var contextObject = e.NewValue as ListBoxItem;

            if (target == null || contextObject == null)
                return;

            // The command does nothing if the item has no ContextMenu or has no ListBox ancestor.
            target.Command = new DelegateCommand (() =>
            {
                if (contextObject.ContextMenu == null)
                    return;

                var parent = LayoutHelper.FindParent<ListBox> (contextObject);
                if (parent == null) return;

                parent.UnselectAll();

                contextObject.IsSelected = true;
                // Opening runs through the item's dispatcher at Normal priority, after the
                // selection change. The DataContext is copied so bindings inside the menu see the
                // item's data.
                contextObject.Dispatcher.RunAsync (() =>
                {
                    contextObject.ContextMenu.DataContext = contextObject.DataContext;
                    contextObject.ContextMenu.IsOpen = true;
                }, DispatcherPriority.Normal);
            });
        }
    }
}
