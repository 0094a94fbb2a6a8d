/*
 * Attached properties that let a context menu take its DataContext from a named ancestor of the
 * element it opens on, and choose its placement by how it was invoked. Setting
 * TrackContextMenuOpeningSource to true on an element hooks ContextMenuOpening, which stores on
 * that element's ContextMenu whether a cursor position was reported, as IsInvokedViaMouse. Setting
 * DataContextProviderName on a ContextMenu subscribes to its Opened event. When the menu opens,
 * the handler walks up from PlacementTarget to the ancestor with that Name, copies its DataContext
 * to the menu and sets Placement from IsInvokedViaMouse. ContextMenuOpening fires before the menu
 * opens, so the flag is current when Opened reads it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.MyAdmin.Tools
{
    class MenuDataContextLocator
    {
        /// <summary>
        /// Meant to be set on a ContextMenu; ProviderNameChanged ignores any other target and any
        /// null name.
        /// </summary>
        public static readonly DependencyProperty DataContextProviderNameProperty =
            DependencyProperty.RegisterAttached(
                "DataContextProviderName",
                typeof(string),
                typeof(MenuDataContextLocator),
                new PropertyMetadata(default(string), ProviderNameChanged));

        public static void SetDataContextProviderName(DependencyObject element, string value)
        {
            element.SetValue(DataContextProviderNameProperty, value);
        }

        public static string GetDataContextProviderName(DependencyObject element)
        {
            return (string)element.GetValue(DataContextProviderNameProperty);
        }

        public static readonly DependencyProperty TrackContextMenuOpeningSourceProperty =
            DependencyProperty.RegisterAttached(
                "TrackContextMenuOpeningSource",
                typeof(bool),
                typeof(MenuDataContextLocator),
                new PropertyMetadata(false, TrackContextMenuOpeningSourceChanged));

        public static void SetTrackContextMenuOpeningSource(DependencyObject element, bool value)
        {
            element.SetValue(TrackContextMenuOpeningSourceProperty, value);
        }

        public static bool GetTrackContextMenuOpeningSource(DependencyObject element)
        {
            return (bool)element.GetValue(TrackContextMenuOpeningSourceProperty);
        }

        private static void TrackContextMenuOpeningSourceChanged(
            DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Direct cast, so setting this property on a DependencyObject that is not a
            // FrameworkElement throws InvalidCastException.
            var element = (FrameworkElement)sender;
            // The callback runs only when the value actually changes, so subscribing on true and
            // unsubscribing on false keeps at most one handler per element.
            if ((bool)e.NewValue)
            {
                element.ContextMenuOpening += OnContextMenuOpening;
            }
            else
            {
                element.ContextMenuOpening -= OnContextMenuOpening;
            }
        }

        private static void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var element = (FrameworkElement) sender;
            if (element.ContextMenu != null)
            {
                // WPF reports CursorLeft and CursorTop as -1 when the menu is opened from the
                // keyboard, so non-negative coordinates mean a mouse invocation.
                element.ContextMenu.SetValue(IsInvokedViaMouseProperty,
                    e.CursorLeft >= 0 && e.CursorTop >= 0);
            }
        }

        /// <summary>
        /// Defaults to true, so a menu whose owner never tracks the opening source opens at the
        /// mouse point.
        /// </summary>
        public static readonly DependencyProperty IsInvokedViaMouseProperty =
            DependencyProperty.RegisterAttached(
                "IsInvokedViaMouse",
                typeof(bool),
                typeof(MenuDataContextLocator),
                new PropertyMetadata(true));

        public static void SetIsInvokedViaMouse(DependencyObject element, bool value)
        {
            element.SetValue(IsInvokedViaMouseProperty, value);
        }

        public static bool GetIsInvokedViaMouse(DependencyObject element)
        {
            return (bool)element.GetValue(IsInvokedViaMouseProperty);
        }

        private static void ProviderNameChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            var menu = sender as ContextMenu;
            var providerName = e.NewValue as string;
            if (menu == null || providerName == null)
                return;

            menu.Opened += (s, a) =>
            {
                var element = menu.PlacementTarget as FrameworkElement;
                if (element == null)
                    return;

                // The predicate accepts only a FrameworkElement whose Name equals providerName
                // exactly, with case-sensitive comparison.
                var context = element.FindParent(x =>
                {
                    var fe = x as FrameworkElement;
                    return fe != null && fe.Name == providerName;
                });
                // With no such ancestor, the menu keeps its current DataContext and Placement.
                if (context == null)
                    return;

                // Example: opened with the keyboard, IsInvokedViaMouse is false, so the menu is
                // placed below its target instead of at the mouse point.
                menu.Placement = (bool)menu.GetValue(IsInvokedViaMouseProperty)
                    ? PlacementMode.MousePoint
                    : PlacementMode.Bottom;
                menu.DataContext = context.DataContext;
            };
        }
    }
}
