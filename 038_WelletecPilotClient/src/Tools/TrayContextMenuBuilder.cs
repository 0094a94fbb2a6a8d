/*
 * The Director attached property makes a TaskbarIcon rebuild its tray context menu every time the
 * menu opens. Setting a director hooks PreviewTrayContextMenuOpen. On each opening, a new
 * ContextMenu is created, tagged with the director's MenuName as its automation id, filled by the
 * director through a ContextMenuBuilder and assigned to the icon. IsDefaultContextMenuItem treats
 * a bold menu item as the default entry.
 */
namespace Welletec.Pilot.Client.Tools
{
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;

    using Welletec.Pilot.VisualElements.Tools;

    using Hardcodet.Wpf.TaskbarNotification;

    public static class TrayContextMenuBuilder
    {
        public static readonly DependencyProperty DirectorProperty =
            DependencyProperty.RegisterAttached("Director", typeof(IContextMenuDirector), typeof(TrayContextMenuBuilder), new PropertyMetadata(null, OnDirectorChanged));

        public static IContextMenuDirector GetDirector(DependencyObject obj)
        {
            return (IContextMenuDirector)obj.GetValue(DirectorProperty);
        }

        public static void SetDirector(DependencyObject obj, IContextMenuDirector value)
        {
            obj.SetValue(DirectorProperty, value);
        }

        private static void OnDirectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var taskbarIcon = d as TaskbarIcon;

            // Any element other than a TaskbarIcon throws, even when the value is being cleared.
            if (!(d is TaskbarIcon))
            {
                throw new System.NotSupportedException("The TrayContextMenuBuilder.Director behavior can be attached to a TaskbarIcon instance only.");
            }

            // Removing the handler before adding it keeps a single subscription when the director
            // is set several times.
            taskbarIcon.PreviewTrayContextMenuOpen -= OnContextMenuOpening;
            taskbarIcon.PreviewTrayContextMenuOpen += OnContextMenuOpening;
            // The icon starts with an empty menu, which the opening handler replaces.
            taskbarIcon.ContextMenu = new ContextMenu();
        }

        private static void OnContextMenuOpening(object sender, RoutedEventArgs e)
        {
            var owner = (FrameworkElement)sender;
            var director = GetDirector(owner);
            // With no director set, the menu already assigned stays in place.
            if (director == null) return;

            var menu = new ContextMenu();
            menu.SetValue(AutomationProperties.AutomationIdProperty, director.MenuName);
            menu.Closed += menu_Closed;
            var builder = new ContextMenuBuilder(menu.Items);
            director.Construct(builder, owner);
            // A new menu is assigned on every opening, so items are rebuilt from the director's
            // current state rather than reused.
            owner.ContextMenu = menu;
        }

        static void menu_Closed(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Bold font weight marks the default item, and TrayController.InvokeDefaultCommand uses
        /// this check to find the entry it runs.
        /// </summary>
        public static bool IsDefaultContextMenuItem(this MenuItem item)
        {
            return item.FontWeight == FontWeights.Bold;
        }
    }
}
